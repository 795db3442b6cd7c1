using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
	/// <summary>
	/// Affine transformation in 3D.
	///     [ <see cref="Sx" />  <see cref="Sxy" />  <see cref="Sxz" />  <see cref="Tx" /> ]
	/// M = [ <see cref="Syx" />  <see cref="Sy" />   <see cref="Syz" />  <see cref="Ty" /> ]
	///     [ <see cref="Szx" />  <see cref="Szy" />  <see cref="Sz" />   <see cref="Tz" /> ]
	///     [ <see cref="Px" />    <see cref="Py" />    <see cref="Pz" />    <see cref="W" /> ]
	///     The last row with <see cref="Px" />, <see cref="Py" />, <see cref="Pz" />, <see cref="W" /> is always <c>[0, 0, 0, 1]</c>.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "", Name = "Affine3D")]
	public readonly partial struct AffineTransform3D : ITransform3D, IApproxEquatable<AffineTransform3D>
	{
		/// <summary>
		/// Only the three stored rows count; the fourth row [0, 0, 0, 1] is implied and never
		/// stored.
		/// </summary>
		public const int MatrixRows = 3;

		public const int MatrixCols = 4;

		/// <summary>
		/// 3D transformation part.
		///     [ <see cref="Sx" />  <see cref="Sxy" />  <see cref="Sxz" /> ]
		/// M = [ <see cref="Syx" />  <see cref="Sy" />   <see cref="Syz" /> ]
		///     [ <see cref="Szx" />  <see cref="Szy" />  <see cref="Sz" />  ]
		/// </summary>
		[DataMember(Name = "Mat3", IsRequired = true)]
		public readonly Mat3D Mat3;

		/// <summary>
		/// Translation argument vector.
		/// </summary>
		[DataMember(Name = "TVec3", IsRequired = true)]
		public readonly Vector3D TVec3;

		/// <summary>
		/// 3x3 transformation part.
		/// </summary>
		public Mat3D Mat3X3 => Mat3;

		/// <summary>
		/// (0, 0) coefficient.
		/// </summary>
		public double Sx => Mat3.M00;

		/// <summary>
		/// (1, 1) coefficient.
		/// </summary>
		public double Sy => Mat3.M11;

		/// <summary>
		/// (2, 2) coefficient.
		/// </summary>
		public double Sz => Mat3.M22;

		/// <summary>
		/// (0, 3) coefficient.
		/// </summary>
		public double Tx => TVec3.X;

		/// <summary>
		/// (1, 3) coefficient.
		/// </summary>
		public double Ty => TVec3.Y;

		/// <summary>
		/// (2, 3) coefficient.
		/// </summary>
		public double Tz => TVec3.Z;

		/// <inheritdoc />
		public bool IsValid => Mat3.IsValid && TVec3.IsValid;

		/// <summary>
		/// No validation happens here; IsValid checks both the matrix and the translation
		/// afterwards.
		/// </summary>
		public AffineTransform3D(in Mat3D mat3, Vector3D tVec3)
		{
			Mat3 = mat3;
			TVec3 = tVec3;
		}

		/// <summary>
		/// Constructs the transformation from individual coefficients.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static AffineTransform3D FromCoeffs(
			double sx, double sxy, double sxz, double tx,
			double syx, double sy, double syz, double ty,
			double szx, double szy, double sz, double tz)
		{
			// Coefficients are passed row by row; the fourth column (tx, ty, tz) goes into the
			// translation vector instead.
			var mat = Mat3D
				.FromCoeffs(sx, sxy, sxz,
					syx, sy, syz,
					szx, szy, sz);
			// Translation is kept apart from Mat3, so Mat3 holds only the linear part.
			return new AffineTransform3D(mat, new Vector3D(tx, ty, tz));
		}

		/// <summary>
		/// Constructs the transformation from array (column major order).
		/// </summary>
		[Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static AffineTransform3D FromColSpan12(System.ReadOnlySpan<double> span)
			=> span.Length < 12
				? throw new System.ArgumentException("At least 12 items needed.", nameof(span))
				: new AffineTransform3D(
					Mat3D.FromColSpan9(span),
					new Vector3D(span[9], span[10], span[11]));

		/// <summary>
		/// Constructs the transformation from array (row major order).
		/// </summary>
		[Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static AffineTransform3D FromRowSpan12(System.ReadOnlySpan<double> span)
			=> span.Length < 12
				? throw new System.ArgumentException("At least 12 items needed.", nameof(span))
				: new AffineTransform3D(
					new Vector3D(span[0], span[4], span[8]),
					new Vector3D(span[1], span[5], span[9]),
					new Vector3D(span[2], span[6], span[10]),
					new Vector3D(span[3], span[7], span[11]));

		/// <summary>
		/// Constructs the transformation from a 2D transformation.
		/// </summary>
		[Pure]
		public static AffineTransform3D FromAffine2D(in AffineTransform2D affineTrf)
			=> new AffineTransform3D(
				affineTrf.Mat2.XCol.ToVector3D(0.0d),
				affineTrf.Mat2.YCol.ToVector3D(0.0d),
				Vector3D.UnitZ,
				affineTrf.TVec2.ToVector3D(0.0d));

		/// <summary>
		/// Constructs the transformation from a rigid transformation.
		/// </summary>
		[Pure]
		public static AffineTransform3D FromRigid3D(in RigidTransform3D rigidTrf)
			=> new AffineTransform3D(rigidTrf.Mat3X3, rigidTrf.TVec3);

		/// <summary>
		/// Converts the transformation to the rigid transformation.
		/// </summary>
		/// <param name="checkOrthogonality">
		/// Perform strict orthogonality check of the rigid transformation.
		/// If the orthogonality check fails in debug configuration then <see cref="Debug.Fail(string)" />is called, otherwise exception is thrown.
		/// </param>
		[Pure]
		public RigidTransform3D ToRigid3D(bool checkOrthogonality)
			=> RigidTransform3D.FromAffine3D(this, checkOrthogonality);

		/// <summary>
		/// Constructs the translation transformation.
		/// </summary>
		[Pure]
		public static AffineTransform3D Translation(Vector3D trans2)
			=> new AffineTransform3D(Mat3D.Identity, trans2);

		/// <summary>
		/// Constructs the translation transformation.
		/// </summary>
		[Pure]
		public static AffineTransform3D Translation(double tx, double ty, double tz)
			=> Translation(new Vector3D(tx, ty, tz));

		/// <summary>
		/// Constructs the scale transformation.
		/// </summary>
		[Pure]
		public static AffineTransform3D Scale(double sx, double sy, double sz)
			=> new AffineTransform3D(Mat3D.Scale(sx, sy, sz), Vector3D.Zero);

		/// <summary>
		/// Constructs the scale transformation.
		/// </summary>
		[Pure]
		public static AffineTransform3D ScaleUniform(double s)
			=> Scale(s, s, s);

		/// <summary>
		/// Constructs the rotation transformation around origin. The angles is in radians.
		/// </summary>
		[Pure]
		public static AffineTransform3D RotationRad(Axis3D axis, double rotRad)
			=> new AffineTransform3D(Mat3D.RotationRad(axis, rotRad), Vector3D.Zero);

		/// <summary>
		/// Constructs the rotation transformation around origin. The angles is in degrees.
		/// </summary>
		[Pure]
		public static AffineTransform3D RotationDeg(Axis3D axis, double rotDeg)
			=> RotationRad(axis, MathUtilities.DegToRad(rotDeg));

		/// <inheritdoc />
		[MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
		public Line3D Map(in Line3D line)
			=> new Line3D(Map(line.Pt0), Map(line.Pt1));

		/// <inheritdoc />
		[MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
		public Point2D MapNormed(Point3D pt)
		{
			// Treats the mapped 3D point as homogeneous 2D coordinates and divides by Z; for
			// example (4, 6, 2) gives (2, 3).
			var pt2 = Map(pt);
			// Exact zero is rejected because dividing by it would give infinities; values very
			// close to zero still pass and can produce huge coordinates.
			if (pt2.Z == 0.0d) throw new System.InvalidOperationException($@"Computed point is degenerate.");
			// One reciprocal is computed and reused for both X and Y.
			var zi = 1.0d / pt2.Z;
			return new Point2D(pt2.X * zi, pt2.Y * zi);
		}

		/// <summary>
		/// Delegates to Compose, so operand order follows Compose; composition is not commutative.
		/// </summary>
		public static AffineTransform3D operator *(in AffineTransform3D left, in AffineTransform3D right)
			=> left.Compose(right);

		/// <summary>
		/// A rigid right operand is widened to affine first, so the result is affine and not rigid.
		/// </summary>
		public static AffineTransform3D operator *(in AffineTransform3D left, in RigidTransform3D right)
			=> left * right.ToAffine3D();

		/// <summary>
		/// A rigid left operand is likewise widened before composing.
		/// </summary>
		public static AffineTransform3D operator *(in RigidTransform3D left, in AffineTransform3D right)
			=> left.ToAffine3D() * right;

		/// <inheritdoc />
		[Pure]
		public bool AlmostEqual(AffineTransform3D other, double epsilon = MathUtilities.Eps1EM6)
			=> Mat3.AlmostEqual(other.Mat3, epsilon) && TVec3.AlmostEqual(other.TVec3, epsilon);

		/// <inheritdoc />
		public override string ToString() =>
			$@"[{Mat3.M00:0.###}; {Mat3.M01:0.###}; {Mat3.M02:0.###}; {TVec3.X:0.###} |"
			+ $@" {Mat3.M10:0.###}; {Mat3.M11:0.###}; {Mat3.M12:0.###}; {TVec3.Y:0.###} |"
			+ $@" {Mat3.M20:0.###}; {Mat3.M21:0.###}; {Mat3.M22:0.###}; {TVec3.Z:0.###}]";

		/// <summary>
		/// Identity leaves every point unchanged: unit Mat3, zero translation.
		/// </summary>
		public static readonly AffineTransform3D Identity = new AffineTransform3D(Mat3D.Identity, Vector3D.Zero);
	}

	/// <summary>
	/// Surrogate.
	/// </summary>
	[DataContract(Namespace = "", Name = "AffineTransform3D")]
	internal class AffineTransform3DSurrogate
	{
		/// <summary>
		/// The wire name "Matrix3x4" and the row-major order of twelve values define the stored
		/// format.
		/// </summary>
		[DataMember(Name = "Matrix3x4", IsRequired = true)]
		private double[]? Matrix12 { get; set; }

		/// <summary>
		/// Each row writes its three linear terms and then its translation, matching the layout
		/// FromRowSpan12 reads.
		/// </summary>
		public AffineTransform3DSurrogate(in AffineTransform3D m)
			=> Matrix12 = new[]
			{
				m.Mat3.M00, m.Mat3.M01, m.Mat3.M02, m.TVec3.X,
				m.Mat3.M10, m.Mat3.M11, m.Mat3.M12, m.TVec3.Y,
				m.Mat3.M20, m.Mat3.M21, m.Mat3.M22, m.TVec3.Z
			};

		/// <summary>
		/// Surrogate to affine transformation.
		/// </summary>
		[Pure]
		public AffineTransform3D ToAffineTransform2D()
			=> Matrix12 == null
				? throw new System.InvalidOperationException("Failed to deserialize.")
				: Matrix12.Length != 12
					? throw new System.ArgumentOutOfRangeException(nameof(Matrix12), "Invalid number of items.")
					: AffineTransform3D.FromRowSpan12(Matrix12);
	}
}
