// Stand-in for WpfCanvas, which no registry here serves: the overlays that the canvas attaches, one per kind of marker.
using System.Collections.Generic;
using System.Windows.Media;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace WpfCanvas.Overlays
{
    public class PointMarkerOverlay : MarkerOverlay<IPointMarkerViewModel, PointMarker<IPointMarkerViewModel>>
    {
        public IReadOnlyList<PointMarker<IPointMarkerViewModel>> PointMarkers => Markers;
        protected override PointMarker<IPointMarkerViewModel> CreateMarker(IPointMarkerViewModel viewModel) => new(viewModel);
    }

    public class LineOverlayBase<TViewModel> : MarkerOverlay<TViewModel, LineMarker<TViewModel>> where TViewModel : class
    {
        public IReadOnlyList<LineMarker<TViewModel>> LineElements => Markers;
        protected override LineMarker<TViewModel> CreateMarker(TViewModel viewModel) => new(viewModel);
    }

    public class LineOverlay : LineOverlayBase<ILineMarkerViewModel> { }
    public class ExtremeLineOverlay : LineOverlayBase<IExtremeLineViewModel> { }
    public class RodLineOverlay : LineOverlayBase<IExtremeLineViewModel> { }
    public class TransLineOverlay : LineOverlayBase<ITransLineMarkerViewModel> { }
    public class CrackLineOverlay : LineOverlayBase<ICrackLineMarkerViewModel> { }
    public class TorsionLineOverlay : LineOverlayBase<ITorsionLineMarkerViewModel> { }
    public class CaliperOverlay : LineOverlayBase<ICaliperViewModel> { }

    public class BendLineOverlay : MarkerOverlay<IBendLineMarkerViewModel, PolyLineMarker>
    {
        public IReadOnlyList<PolyLineMarker> PolyLineMarkers => Markers;
        public IReadOnlyList<PolyLineMarker> LineElements => Markers;
        protected override PolyLineMarker CreateMarker(IBendLineMarkerViewModel viewModel) => new(viewModel);
    }

    public class PolygonOverlay : MarkerOverlay<IPolygonMarkerViewModel, PolygonMarker>
    {
        public IReadOnlyList<PolygonMarker> PolygonMarkers => Markers;
        public void SetLinearColorScale(IReadOnlyList<Color> colors) => SetColorScale(colors);

        /// <summary>The polygon gets this overlay's canvas to convert its points with.</summary>
        protected override PolygonMarker CreateMarker(IPolygonMarkerViewModel viewModel)
        {
            viewModel.CanvasCoordinateConverter = Canvas;
            return new(viewModel);
        }
    }

    public class NetOverlay : MarkerOverlay<INetMarkerViewModel, NetMarker>
    {
        public IReadOnlyList<NetMarker> NetMarkers => Markers;
        protected override NetMarker CreateMarker(INetMarkerViewModel viewModel) => new(viewModel);
    }

    public class RosetteOverlay : MarkerOverlay<IRosetteMarkerViewModel, RosetteMarker>
    {
        public IReadOnlyList<RosetteMarker> RosetteMarkers => Markers;
        protected override RosetteMarker CreateMarker(IRosetteMarkerViewModel viewModel) => new(viewModel);
    }

    public class LadderOverlay : MarkerOverlay<ILadderMarkerViewModel, LadderMarker>
    {
        public IReadOnlyList<LadderMarker> LadderMarkers => Markers;
        protected override LadderMarker CreateMarker(ILadderMarkerViewModel viewModel) => new(viewModel);
    }

    public class PointsOverlay<TViewModel> : MarkerOverlay<TViewModel, PointMarker<TViewModel>> where TViewModel : class
    {
        protected override PointMarker<TViewModel> CreateMarker(TViewModel viewModel) => new(viewModel);
    }

    public class CoordinateSystemOverlay : PointsOverlay<ICoordinateSystemViewModel>
    {
        /// <summary>Whether the user may drag the coordinate system's points.</summary>
        public bool IsManipulable { get; set; }
    }

    public class DetachableCoordinateSystemOverlay : PointsOverlay<IDetachableCoordinateSystemViewModel> { }
    public class PerspectiveRectangleOverlay : PointsOverlay<IPerspectiveRectangleViewModel> { }
    public class CalibrationGridOverlay : PointsOverlay<ICalibrationGridViewModel> { }
}
