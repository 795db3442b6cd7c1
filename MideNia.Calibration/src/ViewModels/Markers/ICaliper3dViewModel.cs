using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Markers;

/// <summary>
/// A caliper line measured across a stereo pair, as the composite adjustment shows it.
/// </summary>
public interface ICaliper3dViewModel : ILineMarkerViewModel
{
}
