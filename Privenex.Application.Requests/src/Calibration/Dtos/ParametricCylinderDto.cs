/*
 * Describes a cylinder fitted in 3D by its centre P0, axis direction, radius, height and a
 * reference point off the axis, and derives values used to draw it. P1 and P2 are the axis end
 * points, half the height on either side of P0. The display line is computed once in the
 * constructor from those points and the reference point.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Privenex.Application.Requests.Calibration.Dtos {
    [ImmutableObject(true)]
    public class ParametricCylinderDto {
        public ParametricCylinderDto(Point3D p0, UVector3D zAxis, double radius, double height, Point3D zAxisAndXOrigin) {
            this.P0 = p0;
            this.ZAxis = zAxis;
            this.Radius = radius;
            this.Height = height;
            this.ZAxisAndXOrigin = zAxisAndXOrigin;
            // This must run after the other properties are set, because EstimateDisplayAxisZ reads
            // P1, P2 and ZAxisAndXOrigin.
            this.DisplayAxisZ = EstimateDisplayAxisZ();
        }

        public Point3D P0 { get; }

        public UVector3D ZAxis { get; }

        public double Radius { get; }

        public double Height { get; }

        /// <summary>
        /// Point on the ZAxis used also to compute point where X-axis passes - the point must not be on ZAxis!
        /// </summary>
        public Point3D ZAxisAndXOrigin { get; }

        [NotNull]
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public Point3D P1 {
            get { return this.P0 - 0.5 * this.Height * this.ZAxis.Vec3; }
        }

        [NotNull]
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public Point3D P2 {
            get { return this.P0 + 0.5 * this.Height * this.ZAxis.Vec3; }
        }

        public double Diameter {
            get { return 2 * this.Radius; }
        }

        /// <summary>
        /// Five percent of the diameter: radius 10 gives diameter 20, fraction 1 and
        /// DisplayInnerDiameter 19.
        /// </summary>
        public double DiameterFraction {
            get { return this.Diameter * 0.05; }
        }

        public double DisplayInnerDiameter {
            get { return this.Diameter - this.DiameterFraction; }
        }

        [NotNull]
        public Line3D DisplayAxisZ { get; }

        [NotNull]
        public Point3D DisplayAxisZPt0 {
            get { return this.DisplayAxisZ.Pt0; }
        }

        [NotNull]
        public Point3D DisplayAxisZPt1 {
            get { return this.DisplayAxisZ.Pt1; }
        }

        [NotNull]
        private Line3D EstimateDisplayAxisZ() {
            // Projects the reference point onto the axis. From that foot point, the line toward
            // the reference point is asked, through GetEndPointForLength, for three times the
            // point's distance from the axis, for example 12 for a point 4 away.
            var p0 = new Line3D(this.P1, this.P2).GetProjectedPoint(this.ZAxisAndXOrigin);
            var length = p0.DistanceTo(this.ZAxisAndXOrigin);
            var pt1 = new Line3D(p0, this.ZAxisAndXOrigin).GetEndPointForLength(length * 3);
            return new Line3D(p0, pt1);
        }
    }
}
