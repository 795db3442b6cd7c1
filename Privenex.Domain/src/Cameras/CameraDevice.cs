/*
 * Wraps one device from the camera library and copies its id and model name when it is built. The
 * model name is mapped to a short product name through a fixed table. Capability queries and test
 * switching pass straight to the wrapped device. Info stays null until UpdateInfoForOpenCamera
 * takes a snapshot of the device's resolution and frame-rate limits.
 */
using System;
using System.Collections.Generic;
using CameraLibrary.Common.Devices;

namespace Privenex.Domain.Cameras
{
    public class CameraDevice
    {
        /// <summary>
        /// Mapping of available camera model names to the "product name" of the corresponding camera.
        /// </summary>
        private static readonly Dictionary<string, string> CameraModelNameToProductName =
            new Dictionary<string, string>
            {
                { "Blackfly S BFS-U3-13Y3M", "M1" },      // M1
                { "Blackfly BFLY-U3-23S6M", "M2" },       // M2
                { "Blackfly S BFS-U3-51S5M", "M5" },      // M5
                { "Blackfly S BFS-U3-63S4M", "M6" },      // M6
                { "Blackfly S BFS-U3-88S6M", "M9" },      // M9
                { "Blackfly S BFS-U3-122S6M", "M12" },    // M12
                { "Blackfly S BFS-U3-161S7M", "M16" },    // M16
                { "Blackfly S BFS-U3-244S8M", "M24" },    // M24
                { "a2A5320-23umBAS", "M16B" },    // M16B
                { "acA5472-17umBAS", "M20B" },    // M20B
                { "MER2-502-79U3M", "M5D" },      // M5D
                { "MER2-630-60U3M", "M6D" },      // M6D
                { "ME2P-900-43U3M", "M9D" },      // M9D
                { "Mako U-130B", "LOOP" },        // LOOP
            };

        private readonly ICameraDevice _camera;

        internal CameraDevice(ICameraDevice camera)
        {
            // Null is rejected before any property of the device is read.
            _camera = camera ?? throw new ArgumentNullException(nameof(camera));

            Id = camera.Id;
            ModelName = camera.ModelName;
            // A null model name makes the dictionary lookup throw ArgumentNullException, so
            // construction fails.
            ProductName = MapCameraModelNameToProductName(camera.ModelName);
        }

        public string Id { get; }

        public string ProductName { get; }

        public string ModelName { get; }

        /// <summary>
        /// This is a type test on the wrapped device, run on each read.
        /// </summary>
        public bool IsSynchronizable => _camera is ISynchronizableDevice;

        public CameraDeviceInfo Info { get; private set; }

        internal void UpdateInfoForOpenCamera()
        {
            // Each call replaces Info with a new snapshot read from the device at that moment.
            Info = new CameraDeviceInfo(_camera);
        }

        public void EnableTest()
        {
            _camera.EnableTest();
        }

        public void DisableTest()
        {
            _camera.DisableTest();
        }

        public static string MapCameraModelNameToProductName(string modelName)
        {
            // The lookup is exact and case-sensitive. On a miss, TryGetValue sets productName to
            // null and the next line turns it into the fallback, so a listed name returns its
            // table value and any other name returns "Unknown Camera".
            CameraModelNameToProductName.TryGetValue(modelName, out var productName);
            return productName ?? "Unknown Camera";
        }
    }
}
