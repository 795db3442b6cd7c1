// Stand-in for WpfCanvas, which no registry here serves: the view models that the overlays draw as markers, written by the program, with the members the program reads through them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using WpfCanvas.Common;
using WpfCanvas.Common.DataTypes.Geometry;
using WpfCanvas.ProbeServices;
using WpfCanvas.Common.Overlays.Elements.ViewModels;

namespace WpfCanvas.Overlays.Markers.ViewModels
{
    public interface IPointMarkerViewModel : IMarkerViewModel { }

    public interface ILineMarkerViewModel : IMarkerViewModel, INotifyPropertyChanged
    {
        CameraPointPx? StartPoint { get; }
        CameraPointPx? EndPoint { get; }
        void SetStartPoint(CameraPointPx? startPoint);
        void SetEndPoint(CameraPointPx? endPoint);
        void SetBothEndPoints(CameraPointPx? startPoint, CameraPointPx? endPoint);
    }

    public interface ICaliperViewModel : IMarkerViewModel, INotifyPropertyChanged
    {
        CameraPointPx? StartPoint { get; set; }
        CameraPointPx? EndPoint { get; set; }
        string Text { get; }
    }

    public interface IPolygonMarkerViewModel : IMarkerViewModel
    {
        PolygonShape MainShape { get; }
        PolygonShape HoleShape { get; }

        /// <summary>Handed in by the overlay that draws the polygon: its canvas.</summary>
        ICoordinateConverter CanvasCoordinateConverter { get; set; }

        /// <summary>Number of colour bands of the scale; 0 for a continuous scale.</summary>
        int DiscreteScaleSteps { get; }
    }

    public interface ICoordinateSystemViewModel : IMarkerViewModel, INotifyPropertyChanged
    {
        CameraPointPx? Pt0 { get; set; }
        CameraPointPx? PtX { get; set; }
        CameraPointPx? PtY { get; set; }
        string TextX { get; set; }
        string TextPt0 { get; }
    }

    public interface IDetachableCoordinateSystemViewModel : IMarkerViewModel
    {
        CameraPointPx? Pt0 { get; }
        CameraPointPx? StartPtX { get; }
        CameraPointPx? EndPtX { get; }
        CameraPointPx? StartPtXy { get; }
        CameraPointPx? EndPtXy { get; }
        void SetPt0(CameraPointPx? pt0);
        void SetStartPtX(CameraPointPx? startPtX);
        void SetEndPtX(CameraPointPx? endPtX);
        void SetStartPtXy(CameraPointPx? startPtXy);
        void SetEndPtXy(CameraPointPx? endPtXy);
    }

    public interface IPerspectiveRectangleViewModel : IMarkerViewModel, INotifyPropertyChanged
    {
        CameraPointPx? Pt0 { get; set; }
        CameraPointPx? PtX { get; set; }
        CameraPointPx? PtY { get; set; }
        CameraPointPx? PtXy { get; set; }
        string TextX { get; }
        string TextY { get; }
        string TextPt0 { get; }
    }

    public interface ICalibrationGridViewModel : IMarkerViewModel { }

    public interface IPointCloudViewModel : IMarkerViewModel
    {
        IReadOnlyList<CameraPointPx> ImagePointsPx { get; }
        IReadOnlyList<bool> PrimaryFlags { get; }
    }

    public interface IBendLineMarkerViewModel : IMarkerViewModel { }
    public interface ICrackLineMarkerViewModel : IMarkerViewModel { }
    public interface IExtremeLineViewModel : IMarkerViewModel
    {
        string ColorScaleTitle { get; }
    }
    public interface ILadderMarkerViewModel : IMarkerViewModel { }

    public interface INetMarkerViewModel : IMarkerViewModel
    {
        INetCameraPx Geometry { get; }
    }

    public interface IRosetteMarkerViewModel : IMarkerViewModel { }
    public interface ITorsionLineMarkerViewModel : IMarkerViewModel { }
    public interface ITransLineMarkerViewModel : IMarkerViewModel, Elements.ITransversalMarkerViewModel { }

    /// <summary>One value per segment of a line, coloured over the scale range; null is a segment not computed.</summary>
    public class ValuedSegments
    {
        public static readonly ValuedSegments Empty = new ValuedSegments(Range2D.Empty, Array.Empty<double?>());

        public ValuedSegments(Range2D scaleRange, IReadOnlyList<double?> values)
        {
            ScaleRange = scaleRange;
            Values = values?.ToArray() ?? throw new ArgumentNullException(nameof(values));
        }

        public Range2D ScaleRange { get; }
        public IReadOnlyList<double?> Values { get; }
    }

    /// <summary>A value at each end of every segment, coloured as a gradient over the scale range.</summary>
    public class ValuedGradientSegments
    {
        public static readonly ValuedGradientSegments Empty = new ValuedGradientSegments(Range2D.Empty, Array.Empty<(double?, double?)>());

        public ValuedGradientSegments(Range2D scaleRange, IReadOnlyList<(double?, double?)> values)
        {
            ScaleRange = scaleRange;
            Values = values?.ToArray() ?? throw new ArgumentNullException(nameof(values));
        }

        public Range2D ScaleRange { get; }
        public IReadOnlyList<(double?, double?)> Values { get; }
    }
}

namespace WpfCanvas.Overlays.Markers.ViewModels.Extensions
{
    /// <summary>Colours of the segments of an extreme line: the segments of the original L0 length and the others.</summary>
    public class ExtremeLineColorConfig
    {
        public Color OriginalL0SegmentColor { get; set; } = Colors.Orange;
        public Color OtherL0SegmentsColor { get; set; } = Colors.DodgerBlue;
    }
}

namespace WpfCanvas.Overlays.Elements
{
    public interface ITransversalMarkerViewModel
    {
        Line3D? WorldLine { get; }
    }
}
