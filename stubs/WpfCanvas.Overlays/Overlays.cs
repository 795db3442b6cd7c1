// Stand-in for WpfCanvas, which no registry here serves: the overlays that the canvas attaches, one per kind of marker.
using WpfCanvas.Common.Overlays;

namespace WpfCanvas.Overlays
{
    public class PointMarkerOverlay : AttachableOverlay { }
    public class LineOverlay : AttachableOverlay { }
    public class ExtremeLineOverlay : AttachableOverlay { }
    public class RodLineOverlay : AttachableOverlay { }
    public class TransLineOverlay : AttachableOverlay { }
    public class CrackLineOverlay : AttachableOverlay { }
    public class BendLineOverlay : AttachableOverlay { }
    public class TorsionLineOverlay : AttachableOverlay { }
    public class PolygonOverlay : AttachableOverlay { }
    public class NetOverlay : AttachableOverlay { }
    public class RosetteOverlay : AttachableOverlay { }
    public class LadderOverlay : AttachableOverlay { }
    public class CaliperOverlay : AttachableOverlay { }
    public class CoordinateSystemOverlay : AttachableOverlay { }
    public class DetachableCoordinateSystemOverlay : AttachableOverlay { }
    public class PerspectiveRectangleOverlay : AttachableOverlay { }
    public class TriangleOverlay : AttachableOverlay { }
    public class CalibrationGridOverlay : AttachableOverlay { }
}
