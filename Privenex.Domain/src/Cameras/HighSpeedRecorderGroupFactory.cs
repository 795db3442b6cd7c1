/*
 * Creates a group of high-speed recorders from the cameras the camera library reports as
 * available, one recorder per requested camera ID and in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CameraLibrary.Common;
using CameraLibrary.Common.Devices;
using CameraLibrary.Common.HighSpeed;

namespace Privenex.Domain.Cameras
{
    public class HighSpeedRecorderGroupFactory : IHighSpeedRecorderGroupFactory
    {
        private readonly ICameraLibrary _cameraLibrary;

        public HighSpeedRecorderGroupFactory(ICameraLibrary cameraLibrary)
        {
            _cameraLibrary = cameraLibrary;
        }

        public HighSpeedRecorderGroup Create(IReadOnlyList<string> cameraIds)
        {
            // An empty ID list throws before the library is queried.
            if (cameraIds.Count == 0)
                throw new ArgumentException("At least one camera is required.");
            var hsRecorders = new IHighSpeedRecorder[cameraIds.Count];
            for (int i = 0; i < cameraIds.Count; i++)
            {
                var cameraId = cameraIds[i];
                // Only devices that implement the high-speed interface are searched. The first one
                // with a matching Id is used; if none matches, the ID is reported as not found.
                var camera = _cameraLibrary.AvailableCameras.OfType<IHighSpeedCameraDevice>().FirstOrDefault(c => c.Id == cameraId)
                    ?? throw new InvalidOperationException($"The camera '{cameraId}' has not been found, cannot open.");
                if (camera.IsOpen)
                    camera.Close();

                hsRecorders[i] = camera.CreateHighSpeedRecorder();
            }
            return new HighSpeedRecorderGroup(hsRecorders);
        }
    }
}
