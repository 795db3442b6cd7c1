/*
 * Holds the four camera-pixel corners of a rectangle seen in perspective, linked to a physical
 * rectangle that supplies its size in millimetres and its labels, and optionally to an origin
 * offset. StoreAllPoints snapshots the corners and RestoreAllPoints writes that snapshot back, so
 * edits can be reverted. Both also recompute the helper lines. IsRectangleConvex and
 * IsNonSelfIntersecting check the corner layout. GetSimplePerspectiveInfo packs the pixel quad and
 * the millimetre size for perspective computation. Changes on the linked view models refresh the
 * text labels through their PropertyChanged handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.ViewModels.Steps;
using Privenex.WpfUtils.Resources;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Utilities;
using WpfCanvas.Common.DataTypes.Geometry;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Markers
{
    public partial class PerspectiveRectangleViewModel : IPerspectiveRectangleViewModel
    {
        /// <summary>
        /// Supplies Width and Height in millimetres, the width and height label strings and
        /// ElementName; any change on it refreshes TextX, TextY and the helper lines.
        /// </summary>
        private readonly PhysicalRectangleViewModel _associatedPhysicalRectangle;
        /// <summary>
        /// May be null, in which case no handler is attached and the origin label falls back to a
        /// zero offset.
        /// </summary>
        private readonly OriginOffsetViewModel _associatedOriginOffset;

        /// <summary>
        /// Snapshot written by StoreAllPoints and read back by RestoreAllPoints; the constructor
        /// fills it, so a restore always has values to return to.
        /// </summary>
        private CameraPointPx? _lastPt0;
        private CameraPointPx? _lastPtX;
        private CameraPointPx? _lastPtY;
        private CameraPointPx? _lastPtXy;

        /// <summary>
        /// Null until SetProjectionErrorPx gives a value; while set, the X-axis label gets a second
        /// line with the error.
        /// </summary>
        private double? _projectionErrorPx;


        public IList<CameraLine> HelperLines { get; } = new List<CameraLine>();

        #region Construction and Initialization

        public PerspectiveRectangleViewModel(
            PhysicalRectangleViewModel associatedPhysicalRectangle,
            OriginOffsetViewModel? associatedOriginOffset,
            CameraPointPx pt0, 
            CameraPointPx ptX,
            CameraPointPx ptY, 
            CameraPointPx ptXy)
        {
            _associatedPhysicalRectangle = associatedPhysicalRectangle;
            _associatedOriginOffset = associatedOriginOffset;


            // Property values bound visually to rectangle need to be updated automatically when changed!
            _associatedPhysicalRectangle.PropertyChanged += PhysicalRectangleOnPropertyChanged;
            if (_associatedOriginOffset != null)
            {
                _associatedOriginOffset.PropertyChanged += OriginOffsetOnPropertyChanged;
            }


            // Corners are assigned before StoreAllPoints so the initial snapshot and the helper
            // lines computed from it reflect the given positions.
            Pt0 = pt0;
            PtX = ptX;
            PtY = ptY;
            PtXy = ptXy;
            StoreAllPoints();


            // Labels are computed once here; afterwards only the property-changed handlers and
            // SetProjectionErrorPx rewrite them.
            TextX = GetAxisXString();
            TextY = _associatedPhysicalRectangle.GetHeightCanvasString();
            TextPt0 = GetOriginString();
        }
        #endregion


        #region Properties

        public CameraPointPx? Pt0 { get; set; }

        public CameraPointPx? PtX { get; set; }

        public CameraPointPx? PtY { get; set; }

        public CameraPointPx? PtXy { get; set; }

        public string TextX { get; private set; }

        public string TextY { get; private set; }

        public string TextPt0 { get; private set; }


        #endregion


        #region Methods

        public void UpdateHelperLines()
        {
            ComputeHelperLines();
        }

        public void StoreAllPoints()
        {
            _lastPt0 = Pt0;
            _lastPtX = PtX;
            _lastPtY = PtY;
            _lastPtXy = PtXy;
            UpdateHelperLines();
        }

        public void RestoreAllPoints()
        {
            Pt0 = _lastPt0;
            PtX = _lastPtX;
            PtY = _lastPtY;
            PtXy = _lastPtXy;
            UpdateHelperLines();
        }

        /// <summary>
        /// Corners are listed in perimeter order (Pt0, PtX, PtXy, PtY). Each corner is then tested
        /// against the polygon formed by the other three. If any corner falls on or inside that
        /// polygon, the quad is concave (for example a dart whose PtXy lies inside triangle Pt0,
        /// PtX, PtY) and the method returns false. Any missing corner also gives false.
        /// </summary>
        public bool IsRectangleConvex()
        {
            // Nulls:
            if (Pt0 == null || PtX == null || PtY == null || PtXy == null) return false;

            Point2D[] allPoints = new[]
            {
                Pt0.Value.PointPx, PtX.Value.PointPx, PtXy.Value.PointPx, PtY.Value.PointPx
            };

            ApproximateEqualityComparer<Point2D> comparer = new ApproximateEqualityComparer<Point2D>(
                (point, otherPoint) => point.AlmostEqual(otherPoint));

            foreach (Point2D point in allPoints)
            {
                // Except with the approximate comparer drops every corner almost equal to the
                // tested one, not just the same instance, and yields distinct points only.
                Point2D[] otherPoints = allPoints.Except(new[] { point }, comparer).ToArray();

                if (point.IntersectWithPolygon(otherPoints)) return false;
            }

            return true;
        }

        /// <summary>
        /// Tests the two pairs of opposite edges: Pt0–PtX against PtY–PtXy, then Pt0–PtY against
        /// PtX–PtXy. If either pair crosses, the quad is a bow-tie. A returned point alone does not
        /// count; the intersects flag must also be set.
        /// </summary>
        public bool IsNonSelfIntersecting()
        {
            // Nulls:
            if (Pt0 == null || PtX == null || PtY == null || PtXy == null) return false;

            Line2D line0 = new Line2D(Pt0.Value.PointPx, PtX.Value.PointPx);
            Line2D line1 = new Line2D(PtY.Value.PointPx, PtXy.Value.PointPx);
            Point2D? intersection = line0.GetIntersection(line1, out bool intersects, out _, out _);

            if (intersection != null && intersects) return false;

            Line2D line2 = new Line2D(Pt0.Value.PointPx, PtY.Value.PointPx);
            Line2D line3 = new Line2D(PtX.Value.PointPx, PtXy.Value.PointPx);
            intersection = line2.GetIntersection(line3, out intersects, out _, out _);

            if (intersection != null && intersects)  return false;

            return true;
        }

        /// <summary>
        /// Unlike the check methods, this throws InvalidOperationException instead of returning a
        /// flag. The cases are a missing corner, corners from different cameras, or a non-positive
        /// width or height, so callers must validate first.
        /// </summary>
        public SimplePerspectiveInfo GetSimplePerspectiveInfo(Point2D worldOrigin)
        {
            // Nulls:
            if (Pt0 == null || PtX == null || PtY == null || PtXy == null) 
                throw new InvalidOperationException("Logic error - all points must be specified.");

            int cameraIndex = Pt0.Value.CameraIndex;
            if (PtX.Value.CameraIndex != cameraIndex || PtY.Value.CameraIndex != cameraIndex || PtXy.Value.CameraIndex != cameraIndex)
                throw new InvalidOperationException("Logic error - all points must belong to the same camera.");

            if (_associatedPhysicalRectangle.Width <= 0 || _associatedPhysicalRectangle.Height <= 0)
                throw new InvalidOperationException("Logic error - rectangle dimensions must be positive.");


            SimplePerspectiveInfo perspectInfo = new SimplePerspectiveInfo
            {
                RectanglePx = new Quad2D
                {
                    Pt0 = Pt0.Value.PointPx,
                    PtX = PtX.Value.PointPx,
                    PtY = PtY.Value.PointPx,
                    PtXy = PtXy.Value.PointPx
                },
                WidthMm = _associatedPhysicalRectangle.Width,
                HeightMm = _associatedPhysicalRectangle.Height,
                WorldOrigin = worldOrigin
            };

            return perspectInfo;
        }

        /// <summary>
        /// Only the X label carries the error, so only TextX is rebuilt; passing null removes the
        /// error line.
        /// </summary>
        public void SetProjectionErrorPx(double? projectionErrPx)
        {
            _projectionErrorPx = projectionErrPx;
            TextX = GetAxisXString();
        }

        /// <summary>
        /// With no error set, a null width string becomes an empty label. With error 2.345, the
        /// label is the width string, a newline, the localized error caption and "=2.3px", since F1
        /// rounds to one decimal.
        /// </summary>
        private string GetAxisXString()
        {
            string widthCanvasString = _associatedPhysicalRectangle.GetWidthCanvasString();

            return _projectionErrorPx == null
                ? widthCanvasString ?? ""
                : $"{widthCanvasString}{Environment.NewLine}{Strings.Error}={_projectionErrorPx:F1}px";
        }

        /// <summary>
        /// Without an origin offset, a zero offset is shown in one-decimal form under the current
        /// culture. The element name always follows on a second line.
        /// </summary>
        private string GetOriginString()
        {
            string offsetCanvasString = _associatedOriginOffset?.GetOffsetCanvasString() 
                                        ?? $"({0.0:F1};{0.0:F1})";

            return $"{offsetCanvasString}{Environment.NewLine}{_associatedPhysicalRectangle.ElementName}";
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// Reacts to every property name, so any change on the physical rectangle rebuilds both
        /// axis labels and the helper lines.
        /// </summary>
        private void PhysicalRectangleOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TextX = GetAxisXString();
            TextY = _associatedPhysicalRectangle.GetHeightCanvasString();
            UpdateHelperLines();
        }

        private void OriginOffsetOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TextPt0 = GetOriginString();
        }

        #endregion

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
