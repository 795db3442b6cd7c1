using WpfCanvas.Common.Overlays.Elements.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    /// <summary>
    /// View model interface for a digital image correlation (DIC) area probe (polygon) always containing multiple points.
    /// </summary>
    public interface IDicAreaProbeViewModel : IPolygonMarkerViewModel
    {
        /// <summary>
        /// Quality score of the speckle pattern inside the polygon.
        /// </summary>
        double PatternQuality { get; set; }

        /// <summary>
        /// Creates the default polygon only when it has no points.
        /// </summary>
        void InitializePolygonIfEmpty();

        /// <summary>
        /// Call after a move completes to commit the new position.
        /// </summary>
        void FinalizeProbeMovement();
    }
}
