using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
    [Serializable, DataContract(Name = "Perspective2D", Namespace = "")]
    public readonly partial struct PerspectiveTransform2D : ITransform2D, IApproxEquatable<PerspectiveTransform2D>
    {
        /// <summary>
        /// The wrapped matrix is 3x3: a 2x2 linear part, a translation column and a perspective
        /// row.
        /// </summary>
        public const int MatrixSize = 3;
        public static readonly PerspectiveTransform2D Identity = new PerspectiveTransform2D(Mat3D.Identity);

        [DataMember(Name = "Mat3", IsRequired = true)]
        public readonly Mat3D Mat3;

        /// <summary>
        /// Defines the projection, scale and horizontal shear ("skew") by 
        /// sending a source point X vector to one destination vector.
        /// </summary>
        public double Sx => Mat3.M00;
        
        /// <summary>
        /// Defines the projection, vertical shear ("skew") and rotation by 
        /// sending a source point Y vector to one destination vector.
        /// </summary>
        public double Sxy => Mat3.M01;
        
        /// <summary>
        /// Defines the translation by sending a source point origin vector to translation vector.
        /// </summary>
        public double Tx => Mat3.M02;
        
        /// <summary>
        /// Defines the projection, horizontal shear ("skew") and rotation by 
        /// sending a source point X vector to one destination vector.
        /// </summary>
        public double Syx => Mat3.M10;
        
        /// <summary>
        /// Defines the projection, scale and vertical shear ("skew") by 
        /// sending a source point Y vector to one destination vector.
        /// </summary>
        public double Sy => Mat3.M11;
        
        /// <summary>
        /// Defines the translation by sending a source point origin vector to translation vector.
        /// </summary>
        public double Ty => Mat3.M12;
        
        /// <summary>
        /// Defines the projection along X axis by the point at infinity (perspective).
        /// </summary>
        public double Px => Mat3.M20;
        
        /// <summary>
        /// Defines the projection along Y axis by the point at infinity (perspective).
        /// </summary>
        public double Py => Mat3.M21;
        
        /// <summary>
        /// Defines scaling by the inverse of the the point at infinity (perspective).
        /// </summary>
        /// <remarks>This is also a component of a translation vector.</remarks>
        public double W => Mat3.M22;
        
        /// <summary>
        /// This delegates to Mat3D.IsValid, so all nine coefficients are tested.
        /// </summary>
        public bool IsValid => Mat3.IsValid;
        
        /// <summary>
        /// ToAffine2D returns null for a non-affine matrix, and the comparison with true turns that
        /// into false.
        /// </summary>
        public bool IsPureTranslation => ToAffine2D()?.IsPureTranslation == true;
        
        /// <summary>
        /// The bottom row must be exactly (0, 0, 1). Any nonzero Px or Py, or W != 1, counts as
        /// perspective, with no tolerance.
        /// </summary>
        bool IsAffine => Mat3.ZRow == Vector3D.UnitZ;

        public PerspectiveTransform2D(in Mat3D mat3) => Mat3 = mat3;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PerspectiveTransform2D FromCoeffs(
            double sx, double sxy, double tx,
            double syx, double sy, double ty,
            double px, double py, double w)
        {
            // Arguments are in row order: the first row is sx, sxy, tx.
            var mat = Mat3D.FromCoeffs(
                sx, sxy, tx,
                syx, sy, ty,
                px, py, w);
            
            return new PerspectiveTransform2D(in mat);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static PerspectiveTransform2D FromColSpan9(ReadOnlySpan<double> span)
        {
            if (span.Length < 9) throw new ArgumentException("At least 9 items needed.", nameof(span));
            var mat = Mat3D.FromColSpan9(span);
            return new PerspectiveTransform2D(in mat);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static PerspectiveTransform2D FromRowSpan9(ReadOnlySpan<double> span)
        {
            if (span.Length < 9) throw new ArgumentException("At least 9 items needed.", nameof(span));
            var mat = Mat3D.FromRowSpan9(span);
            return new PerspectiveTransform2D(in mat);
        }

        [Pure]
        public static PerspectiveTransform2D FromAffine2D(in AffineTransform2D affineTrf)
        {
            // The direction columns get z = 0 and the translation gets z = 1, so the origin maps
            // to TVec2 and the bottom row is (0, 0, 1).
            var xColMat = affineTrf.Mat2.XCol.ToVector3D(0d);
            var yColMat = affineTrf.Mat2.YCol.ToVector3D(0d);
            var tVec = affineTrf.TVec2.ToVector3D(1d);

            return new(xColMat, yColMat, tVec);
        }

        [Pure]
        public static PerspectiveTransform2D Perspective(double px, double py)
        {
            // px and py go into the bottom row (M20, M21), which makes the mapped w equal to px·x
            // + py·y + 1.
            return new PerspectiveTransform2D(new Vector3D(1, 0, px), new Vector3D(0, 1, py), Vector3D.UnitZ);
        }
        

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public Point3D Map(Point3D pt) => Mat3.Map(pt);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public Point3D MapHomogeneous(Point2D pt) => Mat3.MapHomogeneous(pt);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public Point2D Map(Point2D pt) => Mat3.Map(pt);

        /// <summary>
        /// Returns null for any transform with perspective. Otherwise the affine transform decides.
        /// </summary>
        public Point2I? AsIntegralTranslation() => ToAffine2D()?.AsIntegralTranslation();
        
        /// <summary>
        /// Applies the transform on a line.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public Line2D Map(in Line2D line) => new(Map(line.Pt0), Map(line.Pt1));

        [Pure]
        public PerspectiveTransform2D Transpose() => new(Mat3.Transpose());
        
        /// <summary>
        /// Attempts to convert this perspective transform to an affine transform if possible.
        /// </summary>
        /// <returns>The affine transformation, or null if the 3x3 matrix is not meeting the conditions.</returns>
        [Pure]
        public AffineTransform2D? ToAffine2D()
        {
            // A nonzero perspective row cannot be expressed as an affine transform.
            if (!IsAffine) return default;

            return AffineTransform2D.FromCoeffs(Sx, Sxy, Tx,
                                                Syx, Sy, Ty);
        }

        [Pure]
        public PerspectiveTransform2D Invert() => new(Mat3.Invert());
        
        /// <summary>
        /// Computes the derivatives for rotation and skew.
        /// </summary>
        /// <param name="pt">The Z' must be a non-zero.</param>
        [Pure]
        public Mat2D Derivatives(Point2D pt)
        {
            // denom is the homogeneous w of the mapped point. A zero value means the point maps to
            // infinity.
            var denom = (pt.X * Px + pt.Y * Py + W);
            if (denom == 0)
                throw new InvalidOperationException("Derivatives cannot be computed as the normalizing factor is 0.");
            
            var denomSq = denom * denom;

            // These terms come from the quotient rule applied to (Sx·x + Sxy·y + Tx) / denom and
            // its Y counterpart.
            var tanSumX = Sx * Py - Sxy * Px;
            var tanSumY = Syx * Py - Sy * Px;
            // Example: for Identity, denom is 1, so dxdx = dydy = 1 and the cross terms are 0.
            var dxdx = (tanSumX * pt.Y - Tx * Px + W * Sx) / denomSq;
            var dxdy = -(tanSumX * pt.X + Tx * Py - W * Sxy) / denomSq;
            var dydx = (tanSumY * pt.Y - Ty * Px + W * Syx) / denomSq;
            var dydy = -(tanSumY * pt.X + Ty * Py - W * Sy) / denomSq;

            // The first column holds the derivatives with respect to x and the second those with
            // respect to y.
            return new(new Vector2D(dxdx, dydx), new Vector2D(dxdy, dydy));
        }

        public static PerspectiveTransform2D operator *(in PerspectiveTransform2D left, in PerspectiveTransform2D right) => left.Compose(right);
        public static PerspectiveTransform2D operator *(in PerspectiveTransform2D left, in AffineTransform2D right) => left.Compose(right.ToPerspective2D());
        public static PerspectiveTransform2D operator *(in AffineTransform2D left, in PerspectiveTransform2D right) => left.ToPerspective2D().Compose(right);

        /// <summary>
        /// Each of the nine coefficients is compared with the same epsilon, 1e-6 by default.
        /// </summary>
        [Pure]
        public bool AlmostEqual(PerspectiveTransform2D other, double epsilon = MathUtilities.Eps1EM6) =>
            Mat3.AlmostEqual(other.Mat3, epsilon);

        /// <summary>
        /// Prints values at full precision, unlike ToString, which keeps at most six decimals.
        /// </summary>
        [Pure]
        public string ToStringFull() =>  $"[{Sx}; {Sxy}; {Tx} | {Syx}; {Sy}; {Ty} | {Px}; {Py}; {W}]";
        public override string ToString() => $"[{Sx:0.######}; {Sxy:0.######}; {Tx:0.######} | {Syx:0.######}; {Sy:0.######}; {Ty:0.######} | {Px:0.######}; {Py:0.######}; {W:0.######}]";
    }
}
