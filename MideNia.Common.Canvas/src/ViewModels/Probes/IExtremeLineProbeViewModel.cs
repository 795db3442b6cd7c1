using GalriNor.Types.Geometry;
using WpfCanvas.Common.Overlays.Elements.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    /// <summary>
    /// Extreme probe line view model interface.
    /// </summary>
    public interface IExtremeLineProbeViewModel : ILineProbeViewModel, IExtremeLineViewModel
    {
        /// <summary>
        /// When true, L0 keeps its value.
        /// </summary>
        bool IsL0Fixed { get; set; }

    }
}
