using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixHelper.Extensions;
using Point3D = GalriNor.Types.Geometry.Point3D;

namespace HelixHelper.ViewModels
{
    /// <summary>
    /// Builds the points where a mesh crosses one contour level; each crossed triangle adds two
    /// consecutive points, one segment.
    /// </summary>
    public class MeshContourVm : INotifyPropertyChanged
    {
        #region Fields

        private static readonly Color DefaultColor = Color.FromRgb(0, 0, 0);
        private readonly double _relativeOffset;
        private readonly Color _scaleColor;
        private Point3DCollection _positions = new Point3DCollection();
        private bool _useScaleColor;

        #endregion

        #region Construction

        public MeshContourVm(double relativeOffset, Color scaleColor, bool useScaleColor)
        {
            _relativeOffset = relativeOffset;
            _scaleColor = scaleColor;
            UseScaleColor = useScaleColor;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the contour positions.
        /// </summary>
        /// <remarks>
        /// If <see cref="Positions"/> has more than 1 element, lines can be drawn between each
        /// consecutive point to draw a contour line at the contour value.
        /// </remarks>
        public Point3DCollection Positions
        {
            get => _positions;
            private set
            {
                if (Equals(_positions, value)) return;
                _positions = value;
                OnPropertyChanged("Positions");
            }
        }

        internal bool UseScaleColor
        {
            get => _useScaleColor;
            set
            {
                if (_useScaleColor == value) return;
                _useScaleColor = value;
                OnPropertyChanged("Color");
                OnPropertyChanged("UseScaleColor");
            }
        }

        /// <summary>
        /// Gets the color of the lines.
        /// </summary>
        public Color Color => UseScaleColor ? _scaleColor : DefaultColor;

        #endregion

        #region Methods

        /// <summary>
        /// Updates the model view model.
        /// </summary>
        /// <param name="meshTriangles">The mesh triangles.</param>
        /// <param name="points">The points.</param>
        /// <param name="mapValues">The map values for each point.</param>
        /// <param name="mapValueMin">The minimum map value.</param>
        /// <param name="mapValueMax">The maximum map value.</param>
        internal void Update(IReadOnlyList<PlaneIndexedTriangle> meshTriangles,
            IReadOnlyList<Point3D?> points, IReadOnlyList<double?> mapValues,
            double mapValueMin, double mapValueMax)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));

            if (mapValues == null)
                throw new ArgumentNullException(nameof(mapValues));

            if (points.Count != mapValues.Count)
                throw new ArgumentException("Map value count mismatch.");

            // The existing collection is reused; clearing the property first means bindings do not
            // react to each edit and see one change at the end.
            var positions = Positions ?? throw new InvalidOperationException("Logic error - positions cannot be null.");
            Positions = null;

            // The level sits at a fraction of the value range; min 0, max 10 and offset 0.3 give
            // level 3.
            var contourValue = mapValueMin + (mapValueMax - mapValueMin) * _relativeOffset;
            Point3D points1 = default(Point3D), points2 = default(Point3D), points3 = default(Point3D);
            double mapValues1 = 0, mapValues2 = 0, mapValues3 = 0;

            var index = 0;

            foreach (var triangle in meshTriangles)
            {
                // Triangles with a missing point or value are skipped, so a gap in the data leaves
                // a gap in the contour.
                if (!triangle.GetValidPoints(points, ref points1, ref points2, ref points3) ||
                    !triangle.GetValidPoints(mapValues, ref mapValues1, ref mapValues2, ref mapValues3))
                    continue;

                if (double.IsNaN(mapValues1) || double.IsNaN(mapValues2) || double.IsNaN(mapValues3))
                    continue;

                // add a point for each edge of the triangle that
                // has the map value of the provided range
                AddPointOnEdge(positions, points1, mapValues1, points2, mapValues2, contourValue, ref index);
                AddPointOnEdge(positions, points2, mapValues2, points3, mapValues3, contourValue, ref index);
                AddPointOnEdge(positions, points3, mapValues3, points1, mapValues1, contourValue, ref index);
            }

            // Drops points left over from a longer previous result; index is the count written in
            // this pass.
            while (positions.Count > index)
            {
                positions.RemoveAt(index);
            }

            Positions = positions;
        }

        private static void AddPointOnEdge(Point3DCollection positions, Point3D startPoint, double startValue,
            Point3D endPoint, double endValue, double contourValue, ref int index)
        {
            // An edge is crossed only when one end is at or above the level and the other below;
            // this also makes the divisor below nonzero.
            if ((startValue >= contourValue) == (endValue >= contourValue))
                return;

            // Linear interpolation weights: the start point weighs by the far end's distance to
            // the level. Values 2 and 6 with level 3 give 0.75 and 0.25.
            var relativeX = Math.Abs(endValue - contourValue) / Math.Abs(startValue - endValue);
            var relativeY = Math.Abs(startValue - contourValue) / Math.Abs(startValue - endValue);

            var point = (startPoint * relativeX + endPoint * relativeY).ToMPoint3D();

            // Slots from the previous pass are overwritten before new points are appended, which
            // avoids reallocation.
            if (index < positions.Count)
                positions[index] = point;
            else
                positions.Add(point);

            index++;
        }

        #endregion

        #region PropertyChange Handling

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged" /> event.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
