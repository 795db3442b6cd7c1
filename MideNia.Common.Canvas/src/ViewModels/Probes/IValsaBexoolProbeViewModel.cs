/*
 * A ladder marker probe that adds setup of the ladder when it is empty and a step that finalizes
 * probe movement.
 */
using GalriNor.Types;
using GalriNor.Types.Geometry;
using WpfCanvas.Common.Overlays.Elements.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
   public interface IValsaBexoolProbeViewModel : ILadderMarkerViewModel
    {
        void InitializeLadderIfEmpty();

        void FinalizeProbeMovement();
    }
}
