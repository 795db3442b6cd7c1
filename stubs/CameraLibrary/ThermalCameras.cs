// Stand-in for CameraLibrary, which no registry here serves: the thermal camera device type. No thermal camera is driven here, so no device of this type is ever enumerated.
using GalriNor.Types.Geometry;

namespace CameraLibrary.Common.Devices
{
    /// <summary>A camera that maps measured temperatures to image values.</summary>
    public interface IThermalCameraDevice : ICameraDevice
    {
        Range2D GetMappedTemperatureRange();
        void SetMappedTemperatureRange(Range2D range);
        void SetRadiationParameters(float emissivity, float transmittance, float? ambientTemperature);
    }
}
