// Stand-in for WpfCanvas, which no registry here serves: the markers of points, lines, polylines, polygons, nets, rosettes and ladders, with their selectable parts.
using System;
using WpfCanvas.Common.DataTypes.Geometry;
using WpfCanvas.Common.Overlays.Elements;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace WpfCanvas.Overlays
{
    public class PointMarker<TViewModel> : Marker<TViewModel> where TViewModel : class
    {
        public PointMarker(TViewModel viewModel) : base(viewModel) { }

        public ISelectablePointElement SelectableElement => Element<PointElement>("point");
    }

    public class LineMarker<TViewModel> : Marker<TViewModel> where TViewModel : class
    {
        public LineMarker(TViewModel viewModel) : base(viewModel) { }

        public ISelectablePointElement EndMarker => Element<PointElement>("end");
    }

    public interface IPolyLineMarker
    {
        ISelectableElement GetFirstSegmentElement();
        int GetSegmentIndex(ISelectableLineElement segment);
        IMouseMovableElement GetInnerPointElement(int index);
        int GetInnerPointIndex(ISelectablePointElement point);
    }

    public class PolyLineMarker : LineMarker<IBendLineMarkerViewModel>, IPolyLineMarker
    {
        public PolyLineMarker(IBendLineMarkerViewModel viewModel) : base(viewModel) { }

        public ISelectableElement GetFirstSegmentElement() => Element<LineElement>(("segment", 0));
        public int GetSegmentIndex(ISelectableLineElement segment) => Index(segment, "segment");
        public IMouseMovableElement GetInnerPointElement(int index) => Element<PointElement>(("inner", index));
        public int GetInnerPointIndex(ISelectablePointElement point) => Index(point, "inner");

        private int Index(ISelectableElement element, string kind) =>
            TryGetKey<(string, int)>(element, out var key) && key.Item1 == kind ? key.Item2 : -1;
    }

    public interface IPolygonMarker
    {
        IMouseMovableElement GetVertexElement(int index, int shapeIndex, bool isHole);
        bool IsVertex(ISelectablePointElement point);
        (int index, int shapeIndex, bool isHole) GetVertexIndex(ISelectablePointElement point);
        (int index, int shapeIndex, bool isHole) GetEdgeIndex(ISelectableLineElement edge);
        (int shapeIndex, bool isHole) GetPolygonIndex(ISelectablePolygonElement polygon);
        ISelectablePointElement GetCustomPointElement(int index);
        int GetCustomPointIndex(ISelectablePointElement point);
    }

    public class PolygonMarker : Marker<IPolygonMarkerViewModel>, IPolygonMarker
    {
        public PolygonMarker(IPolygonMarkerViewModel viewModel) : base(viewModel) { }

        public IMouseMovableElement GetVertexElement(int index, int shapeIndex, bool isHole) => Element<PointElement>(("vertex", index, shapeIndex, isHole));
        public bool IsVertex(ISelectablePointElement point) => TryGetKey<(string, int, int, bool)>(point, out var key) && key.Item1 == "vertex";
        public (int index, int shapeIndex, bool isHole) GetVertexIndex(ISelectablePointElement point) => Key(point, "vertex");
        public (int index, int shapeIndex, bool isHole) GetEdgeIndex(ISelectableLineElement edge) => Key(edge, "edge");

        public (int shapeIndex, bool isHole) GetPolygonIndex(ISelectablePolygonElement polygon)
        {
            var key = Key(polygon, "polygon");
            return (key.shapeIndex, key.isHole);
        }

        public ISelectablePointElement GetCustomPointElement(int index) => Element<PointElement>(("custom", index));
        public int GetCustomPointIndex(ISelectablePointElement point) => TryGetKey<(string, int)>(point, out var key) && key.Item1 == "custom" ? key.Item2 : -1;

        private (int index, int shapeIndex, bool isHole) Key(ISelectableElement element, string kind) =>
            TryGetKey<(string, int, int, bool)>(element, out var key) && key.Item1 == kind
                ? (key.Item2, key.Item3, key.Item4)
                : throw new ArgumentException($"The element is no {kind} of this polygon.", nameof(element));
    }

    public interface INetMarker
    {
        IMouseMovableElement GetNodeElement(int index);
        int GetNodeIndex(ISelectablePointElement node);
        int GetEdgeIndex(ISelectableLineElement edge);
        int FindOverlappingNodeIndex(int nodeIndex);
    }

    public class NetMarker : Marker<INetMarkerViewModel>, INetMarker
    {
        /// <summary>Nodes closer than this many pixels overlap.</summary>
        public const double OverlapDistance = 3;

        public NetMarker(INetMarkerViewModel viewModel) : base(viewModel) { }

        public IMouseMovableElement GetNodeElement(int index) => Element<PointElement>(("node", index));
        public int GetNodeIndex(ISelectablePointElement node) => Index(node, "node");
        public int GetEdgeIndex(ISelectableLineElement edge) => Index(edge, "edge");

        /// <summary>Another node of the same image within OverlapDistance of the node, or -1.</summary>
        public int FindOverlappingNodeIndex(int nodeIndex)
        {
            var nodes = ViewModel.Geometry.Nodes;
            if (nodes[nodeIndex] is not { } node) return -1;
            for (var i = 0; i < nodes.Count; i++)
            {
                if (i != nodeIndex && nodes[i] is { } other && other.CameraIndex == node.CameraIndex
                    && NetCameraPx.Distance(node, other) < OverlapDistance)
                    return i;
            }

            return -1;
        }

        private int Index(ISelectableElement element, string kind) =>
            TryGetKey<(string, int)>(element, out var key) && key.Item1 == kind ? key.Item2 : -1;
    }

    public class RosetteMarker : Marker<IRosetteMarkerViewModel>
    {
        public RosetteMarker(IRosetteMarkerViewModel viewModel) : base(viewModel) { }

        public ISelectablePointElement ControlElement => Element<PointElement>("control");
    }

    public interface ILadderMarker
    {
        IMouseMovableElement GetControlPointElement(int index);
        int GetControlPointIndex(ISelectablePointElement point);
    }

    public class LadderMarker : Marker<ILadderMarkerViewModel>, ILadderMarker
    {
        public LadderMarker(ILadderMarkerViewModel viewModel) : base(viewModel) { }

        public IMouseMovableElement GetControlPointElement(int index) => Element<PointElement>(("control", index));
        public int GetControlPointIndex(ISelectablePointElement point) =>
            TryGetKey<(string, int)>(point, out var key) && key.Item1 == "control" ? key.Item2 : -1;
    }
}
