namespace Privenex.Domain.Methods.ValueConverters;

/// <summary>
/// Class for converting <see cref="ComputedValue"/> to final <see cref="KeyValueResult"/>
/// to be exported to files.
///
/// Mimic functionality present in <see cref="OfflineState"/> to not depend on that in methods.
/// Has precomputed values that persist throughout all the computation processes, is immutable.
/// </summary>
internal class RealtimeMethodValueConverter : MethodValueConverter
{
    /// <summary>
    /// Live measurement takes FPS directly from the camera setup rather than from timestamps.
    /// </summary>
    public RealtimeMethodValueConverter(RealtimeMethod realtimeMethod) : base(realtimeMethod)
    {
        Fps = realtimeMethod.CameraSetup.Fps;
    }
}
