/*
 * Holds a fixed snapshot of a camera's resolution range and frame-rate range, read once from the
 * device in the internal constructor. Later changes on the device are not reflected here.
 */
using Privenex.Domain.Common;
using CameraLibrary.Common.Devices;
using GalriNor.Types.Geometry;

namespace Privenex.Domain.Cameras
{
    public class CameraDeviceInfo
    {
        internal CameraDeviceInfo(ICameraDevice camera)
        {
            MinResolution = camera.MinResolution;
            MaxResolution = camera.MaxResolution;
            MinFps = camera.GetFpsMin();
            MaxFps = camera.GetFpsMax();
        }

        public Size2I MinResolution { get; }

        public Size2I MaxResolution { get; }

        public double MinFps { get; }

        public double MaxFps { get; }
    }
}
