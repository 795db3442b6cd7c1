using GalriNor.Types.Geometry;
using WpfCanvas.Common.Overlays.Elements.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    /// <summary>
    /// Line probe base view model interface.
    /// </summary>
    public interface ILineProbeViewModel : ILineMarkerViewModel
    {
        /// <summary>
        /// Creates the default line only when it has zero length.
        /// </summary>
        void InitializeLineIfZero();
    }
}
