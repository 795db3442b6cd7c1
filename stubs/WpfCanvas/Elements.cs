// Stand-in for WpfCanvas, which no registry here serves: the selectable elements of the markers drawn on the canvas.
using WpfCanvas.Common.DataTypes.EventArgs;

namespace WpfCanvas.Common.Overlays.Elements
{
    public interface ISelectableElement { }

    public interface IMouseMovableElement : ISelectableElement
    {
        void OnMouseDown(CanvasMouseButtonEventArgs e);
    }

    public interface ISelectablePointElement : IMouseMovableElement { }
    public interface ISelectableLineElement : IMouseMovableElement { }
    public interface ISelectablePolygonElement : ISelectableElement { }
    public interface ISelectableHudElement : ISelectableElement { }

    /// <summary>An element that remembers where the mouse last pressed it, the start of a drag.</summary>
    public abstract class MovableElement : IMouseMovableElement
    {
        public GalriNor.Types.Calibration.CameraPointPx? PressedAt { get; private set; }

        public void OnMouseDown(CanvasMouseButtonEventArgs e) => PressedAt = e.Point;
    }

    public sealed class PointElement : MovableElement, ISelectablePointElement { }
    public sealed class LineElement : MovableElement, ISelectableLineElement { }
}

namespace WpfCanvas.Common.Overlays.Elements.ViewModels
{
    public interface IMarkerViewModel { }
    public interface IBaseMarkerViewModel : IMarkerViewModel { }
}
