/*
 * Stores a straight line for a 3D view model as two end points kept in one Point3DCollection,
 * which starts with both slots set to Media3dExtensions.EmptyPoint. Derived classes pass a new
 * Line3D to UpdatePositions, which overwrites the two slots in place and then announces the start,
 * end and whole-collection properties. GetBoundingBox returns a box only when both ends differ
 * from EmptyPoint. NetVisual3dVmBase reuses the two static helpers for each of its edges.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Media3D;
using HelixHelper.Extensions;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry.Lines;

namespace HelixHelper.ViewModels
{
    public abstract class LineVisual3dVmBase : ProbeVisual3dVmBase
    {
        /// <summary>
        /// Fraction of the line length used as half the edge of the cube placed around each end in
        /// GetLineBoundingBox.
        /// </summary>
        private const double RelativeBoundsOffset = 0.2;
        private const double RelativeMarkerSize = 0.005;

        #region Fields

        private double _zoomInvariantMarkerSize;

        /// <summary>
        /// Holds exactly two entries, index 0 for the start and 1 for the end; UpdatePositions
        /// replaces entries but never adds, removes or swaps the collection.
        /// </summary>
        private readonly Point3DCollection _positions = new Point3DCollection(new[]
            {Media3dExtensions.EmptyPoint, Media3dExtensions.EmptyPoint});

        #endregion

        #region Construction

        protected LineVisual3dVmBase(IDisplayCoordinatesMapper coordinatesMapper, string id,
            string displayName, int vectorCount)
            : base(coordinatesMapper, id, displayName, vectorCount)
        {
        }

        #endregion

        #region Properties

        public override bool IsShown => base.IsShown;

        /// <summary>
        /// Reads the stored slot even while the line is hidden, whereas Positions returns null
        /// then.
        /// </summary>
        public Point3D StartPosition => _positions[0];

        public Point3D EndPosition => _positions[1];

        /// <summary>
        /// Gets a collection of two points representing the line.
        /// </summary>
        public Point3DCollection Positions => IsShown ? _positions : null;

        /// <summary>
        /// Gets the value used to zoom the marker size to give the impression, that it did not change.
        /// </summary>
        public double ZoomInvariantMarkerSize
        {
            get => _zoomInvariantMarkerSize;
            private set
            {
                // Exact comparison skips the notification when a zoom change yields the same size.
                if (_zoomInvariantMarkerSize == value) return;
                _zoomInvariantMarkerSize = value;
                OnPropertyChanged(nameof(ZoomInvariantMarkerSize));
            }
        }

        #endregion

        #region Methods

        public override Rect3D? GetBoundingBox()
        {
            // An unset end means there is nothing to frame, so callers get null rather than a box
            // around the empty marker.
            if (IsLineInvalid(StartPosition, EndPosition))
                return null;

            return GetLineBoundingBox(StartPosition, EndPosition);
        }

        public override void SetCurrentZoom(double zoomValue)
        {
            // Example: a zoom value of 200 gives 0.005 * 200 = 1.
            ZoomInvariantMarkerSize = RelativeMarkerSize * zoomValue;
        }

        protected void UpdatePositions(Line3D? line)
        {
            // The null-conditional lets a null line reach ToMPoint3D without a dereference.
            _positions[0] = (line?.Pt0).ToMPoint3D();
            _positions[1] = (line?.Pt1).ToMPoint3D();

            // Assigning elements does not replace any property value, so each dependent property
            // is announced explicitly.
            OnPropertyChanged(nameof(StartPosition));
            OnPropertyChanged(nameof(EndPosition));
            OnPropertyChanged(nameof(Positions));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool IsLineInvalid(Point3D startPosition, Point3D endPosition)
        {
            // A line is invalid if either end, not only both, equals EmptyPoint.
            return startPosition.Equals(Media3dExtensions.EmptyPoint) ||
                   endPosition.Equals(Media3dExtensions.EmptyPoint);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static Rect3D GetLineBoundingBox(Point3D startPosition, Point3D endPosition)
        {
            // Example: ends (0,0,0) and (10,0,0) give cubeSize 2, boxes X -2..2 and 8..12, union X
            // -2 size 14, Y and Z -2 size 4; a zero-length line gives cubeSize 0 and a flat point
            // box.
            var cubeSize = (startPosition - endPosition).Length * RelativeBoundsOffset;
            var boundsStart = new Rect3D(startPosition.X - cubeSize, startPosition.Y - cubeSize,
                startPosition.Z - cubeSize, cubeSize * 2, cubeSize * 2, cubeSize * 2);
            var boundsEnd = new Rect3D(endPosition.X - cubeSize, endPosition.Y - cubeSize,
                endPosition.Z - cubeSize, cubeSize * 2, cubeSize * 2, cubeSize * 2);
            return Rect3D.Union(boundsStart, boundsEnd);
        }

        #endregion
    }
}
