/*
 * Tracks a single 3D point for display, exposing a fixed-size cube around it as its bounds and a
 * marker size that scales with zoom. Position and ZoomInvariantSize raise change notifications
 * only when their value actually changes. Derived classes set the position through UpdatePosition.
 */
using System;
using HelixHelper.Extensions;
using GalriNor.Types.Calibration;
using System.Windows.Media.Media3D;

namespace HelixHelper.ViewModels
{
    public abstract class PointVisual3dVmBase : ProbeVisual3dVmBase
    {
        private const double BoundsOffset = 1;
        private const double RelativeSize = 0.005;

        /// <summary>
        /// Starts as the empty marker, which GetBoundingBox treats as having no point yet.
        /// </summary>
        private Point3D _position = Media3dExtensions.EmptyPoint;
        private double _zoomInvariantSize;


        /// <summary>
        /// Passes a vector count of 1 to the base, which reserves room for two vector points.
        /// </summary>
        protected PointVisual3dVmBase(IDisplayCoordinatesMapper coordinatesMapper, string id, string displayName)
            : base(coordinatesMapper, id, displayName, 1)
        {
        }


        public Point3D Position
        {
            get => _position;
            private set
            {
                if (Point3D.Equals(_position, value))
                    return;

                _position = value;
                OnPropertyChanged();
            }
        }

        public double ZoomInvariantSize
        {
            get => _zoomInvariantSize;
            private set
            {
                // ReSharper disable once CompareOfFloatsByEqualityOperator
                if (_zoomInvariantSize == value)
                    return;

                _zoomInvariantSize = value;
                OnPropertyChanged();
            }
        }


        public override Rect3D? GetBoundingBox()
        {
            if (Position.Equals(Media3dExtensions.EmptyPoint))
                return null;

            // Returns a cube of side 2 centred on the point; a point at (10, 0, 0) spans X from 9
            // to 11.
            return new Rect3D(Position.X - BoundsOffset, Position.Y - BoundsOffset, Position.Z - BoundsOffset,
                2 * BoundsOffset, 2 * BoundsOffset, 2 * BoundsOffset);
        }

        /// <summary>
        /// Example: a zoom value of 200 gives a size of 1.0.
        /// </summary>
        public override void SetCurrentZoom(double zoomValue)
            => ZoomInvariantSize = RelativeSize * zoomValue;


        protected void UpdatePosition(GalriNor.Types.Geometry.Point3D? position)
            => Position = position.ToMPoint3D();
    }
}
