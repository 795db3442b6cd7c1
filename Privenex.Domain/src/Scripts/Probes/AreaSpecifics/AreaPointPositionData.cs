using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Scripts.Probes.AreaSpecifics
{
    /// <summary>
    /// Reference and tracked position of one area point and the deltas between them; polar values
    /// use the XY plane in 2D and cylindrical coordinates in 3D, as the point probe does.
    /// </summary>
    public readonly struct AreaPointPositionData
    {
        public AreaPointPositionData(Point3D referencePoint, Point3D trackedPoint, double? maxDeltaLength, bool is3D)
        {
            ReferencePoint = referencePoint;
            TrackedPoint = trackedPoint;
            MaxDeltaLength = maxDeltaLength;
            Is3D = is3D;
        }

        public Point3D ReferencePoint { get; }
        public Point3D TrackedPoint { get; }
        public double? MaxDeltaLength { get; }
        public bool Is3D { get; }

        public double PositionX => TrackedPoint.X;
        public double PositionY => TrackedPoint.Y;
        public double PositionZ => TrackedPoint.Z;
        public double PositionRho => Polar(TrackedPoint).R;
        public double PositionPhi => Polar(TrackedPoint).Phi;

        public double DeltaX => TrackedPoint.X - ReferencePoint.X;
        public double DeltaY => TrackedPoint.Y - ReferencePoint.Y;
        public double DeltaZ => TrackedPoint.Z - ReferencePoint.Z;
        public double DeltaXY => TrackedPoint.ToPoint2DNoZ().DistanceTo(ReferencePoint.ToPoint2DNoZ());
        public double DeltaXYZ => TrackedPoint.DistanceTo(ReferencePoint);
        public double DeltaRho => Polar(TrackedPoint).R - Polar(ReferencePoint).R;
        public double DeltaPhi => Polar(TrackedPoint).Phi - Polar(ReferencePoint).Phi;

        /// <summary>
        /// The displacement as a share (0-1) of the largest displacement of the area; null when
        /// that is unknown.
        /// </summary>
        public double? DeltaLength => MaxDeltaLength is > 0 ? DeltaXYZ / MaxDeltaLength : null;

        /// <summary>
        /// The displacement from the reference to the tracked position.
        /// </summary>
        public Vector3D Vector3D => TrackedPoint - ReferencePoint;

        /// <summary>
        /// The displacement from the tracked back to the reference position.
        /// </summary>
        public Vector3D ToInvertedVector3D() => ReferencePoint - TrackedPoint;

        private PointCylindrical3D Polar(Point3D pt) =>
            Is3D ? PointCylindrical3D.FromCartesianPrivenex(pt) : PointCylindrical3D.FromCartesian(new Point3D(pt.X, pt.Y, 0));
    }
}
