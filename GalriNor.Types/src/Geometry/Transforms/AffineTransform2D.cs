using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
	/// <summary>
	/// Affine transformation in 2D.
	///     [ <see cref="Sx" />  <see cref="Sxy" /> <see cref="Tx" /> ]
	/// M = [ <see cref="Syx" />  <see cref="Sy" /> <see cref="Ty" /> ]
	///     [ <see cref="Px" />  <see cref="Py" />  <see cref="W" /> ]
	///     The last row with <see cref="Px" />, <see cref="Py" />, <see cref="W" /> is always <c>[0, 0, 1]</c>.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "", Name = "Affine2D")]
	public readonly partial struct AffineTransform2D : ITransform2D, IApproxEquatable<AffineTransform2D>
	{
		/// <summary>
		/// Only the two stored rows count; the third row [0, 0, 1] is implied by Px, Py and W and
		/// never stored.
		/// </summary>
		public const int MatrixRows = 2;

		public const int MatrixCols = 3;

		/// <summary>
		/// 2D transformation matrix.
		///     [ <see cref="Sx" />  <see cref="Sxy" /> ]
		/// M = [ <see cref="Syx" />  <see cref="Sy" /> ]
		/// </summary>
		[DataMember(Name = "Mat2", IsRequired = true)]
		public readonly Mat2D Mat2;

		/// <summary>
		/// Translation argument vector.
		/// </summary>
		[DataMember(Name = "TVec2", IsRequired = true)]
		public readonly Vector2D TVec2;

		/// <summary>
		/// (0, 0) coefficient.
		/// </summary>
		public double Sx => Mat2.M00;

		/// <summary>
		/// (0, 1) coefficient.
		/// </summary>
		public double Sxy => Mat2.M01;

		/// <summary>
		/// (0, 2) coefficient.
		/// </summary>
		public double Tx => TVec2.X;

		/// <summary>
		/// (1, 0) coefficient.
		/// </summary>
		public double Syx => Mat2.M10;

		/// <summary>
		/// (1, 1) coefficient.
		/// </summary>
		public double Sy => Mat2.M11;

		/// <summary>
		/// (1, 2) coefficient.
		/// </summary>
		public double Ty => TVec2.Y;

		/// <summary>
		/// (2, 0) coefficient. Always zero.
		/// </summary>
		public double Px => 0.0d;

		/// <summary>
		/// (2, 1) coefficient. Always zero.
		/// </summary>
		public double Py => 0.0d;

		/// <summary>
		/// (2, 2) coefficient. Always one.
		/// </summary>
		public double W => 1.0d;

		/// <inheritdoc />
		public bool IsValid => Mat2.IsValid
			&& !double.IsNaN(Tx) && !double.IsInfinity(Tx)
			&& !double.IsNaN(Ty) && !double.IsInfinity(Ty);

		/// <summary>
		/// Takes the 2x2 linear part and the translation as given; nothing here checks validity, so
		/// callers read IsValid when inputs may be NaN or infinite.
		/// </summary>
		public AffineTransform2D(in Mat2D mat2, Vector2D tVec2)
		{
			Mat2 = mat2;
			TVec2 = tVec2;
		}

		/// <summary>
		/// Constructs the transformation from individual coefficients.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static AffineTransform2D FromCoeffs(double sx, double sxy, double tx, double syx, double sy, double ty)
		{
			// Parameters run in row order (sx, sxy, tx, then syx, sy, ty), while Mat2D.FromCoeffs
			// takes only the four linear terms.
			var mat = Mat2D.FromCoeffs(sx, sxy, syx, sy);
			return new AffineTransform2D(mat, new Vector2D(tx, ty));
		}

		/// <summary>
		/// Constructs the transformation from array (column major order).
		/// </summary>
		[Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static AffineTransform2D FromColSpan6(System.ReadOnlySpan<double> span)
			=> span.Length < 6
				? throw new ArgumentException("At least 6 items needed.", nameof(span))
				: new AffineTransform2D(
					Mat2D.FromColSpan4(span),
					new Vector2D(span[4], span[5]));

		/// <summary>
		/// Constructs the transformation from array (row major order).
		/// </summary>
		[Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static AffineTransform2D FromRowSpan6(System.ReadOnlySpan<double> span)
			=> span.Length < 6
				? throw new ArgumentException("At least 6 items needed.", nameof(span))
				: new AffineTransform2D(
					new Vector2D(span[0], span[3]),
					new Vector2D(span[1], span[4]),
					new Vector2D(span[2], span[5]));

		/// <summary>
		/// Constructs the translation transformation.
		/// </summary>
		[Pure]
		public static AffineTransform2D Translation(Vector2D trans2)
			=> new AffineTransform2D(Mat2D.Identity, trans2);

		/// <summary>
		/// Constructs the translation transformation.
		/// </summary>
		[Pure]
		public static AffineTransform2D Translation(double tx, double ty)
			=> Translation(new Vector2D(tx, ty));

		/// <summary>
		/// Constructs the translation transformation for two-corner region. Used for rotation by 180°.
		/// </summary>
		[Pure]
		public static AffineTransform2D RotatedTranslation180(Size2I size)
			=> new AffineTransform2D(Mat2D.Diagonal(-1.0d, -1.0d), new Vector2D(size.Width - 1, size.Height - 1));

		/// <summary>
		/// Constructs the scale transformation.
		/// </summary>
		[Pure]
		public static AffineTransform2D Scale(double sx, double sy)
			=> new AffineTransform2D(Mat2D.Scale(sx, sy), Vector2D.Zero);

		/// <summary>
		/// Constructs the shear transformation.
		/// </summary>
		[Pure]
		public static AffineTransform2D Shear(double sxy, double syx)
			=> new AffineTransform2D(Mat2D.Shear(sxy, syx), Vector2D.Zero);

		/// <summary>
		/// Constructs the rotation transformation around origin. The angles is in radians.
		/// </summary>
		[Pure]
		public static AffineTransform2D RotationRad(double rotRad)
			=> new AffineTransform2D(Mat2D.RotationRad(rotRad), Vector2D.Zero);

		/// <summary>
		/// Constructs the rotation transformation around origin. The angles is in degrees.
		/// </summary>
		[Pure]
		public static AffineTransform2D RotationDeg(double rotDeg)
			=> RotationRad(MathUtilities.DegToRad(rotDeg));

		/// <summary>
		/// Provides <see cref="AffineTransform3D" /> with the same transformations as the original transformation.
		/// </summary>
		[Pure]
		public AffineTransform3D ToAffine3D()
			=> AffineTransform3D.FromAffine2D(this);

		/// <summary>
		/// Provides <see cref="PerspectiveTransform2D" /> with the same transformations as the original transformation.
		/// </summary>
		[Pure]
		public PerspectiveTransform2D ToPerspective2D()
			=> PerspectiveTransform2D.FromAffine2D(this);

		/// <inheritdoc />
		[Pure]
		public Mat2D Derivatives(Point2D pt) => Mat2;

		/// <inheritdoc />
		public Point2I? AsIntegralTranslation()
			=> IsPureTranslation ? TVec2.AsIntegralTranslation() : null;

		/// <inheritdoc />
		[MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
		public Line2D Map(in Line2D line)
			=> new Line2D(Map(line.Pt0), Map(line.Pt1));

		/// <summary>
		/// Delegates to Compose, so the order of operands follows Compose's convention; a*b and b*a
		/// generally differ.
		/// </summary>
		public static AffineTransform2D operator *(in AffineTransform2D left, in AffineTransform2D right)
			=> left.Compose(right);

		/// <inheritdoc />
		[Pure]
		public bool AlmostEqual(AffineTransform2D other, double epsilon = MathUtilities.Eps1EM6)
			=> Mat2.AlmostEqual(other.Mat2, epsilon) && TVec2.AlmostEqual(other.TVec2, epsilon);

		/// <inheritdoc />
		public override string ToString()
			=> $@"[{Sx:0.######}; {Sxy:0.######}; {Tx:0.######} | {Syx:0.######}; {Sy:0.######}; {Ty:0.######}]";

		/// <summary>
		/// Identity maps every point to itself: unit diagonal, zero translation.
		/// </summary>
		public static readonly AffineTransform2D Identity = new AffineTransform2D(Mat2D.Identity, Vector2D.Zero);
	}

	/// <summary>
	/// Surrogate.
	/// </summary>
	[DataContract(Namespace = "", Name = "AffineTransform2D")]
	internal class AffineTransform2DSurrogate
	{
		/// <summary>
		/// The wire name "Matrix2x3" and the row-major order of six values are part of the
		/// serialized format; changing either breaks stored data.
		/// </summary>
		[DataMember(Name = "Matrix2x3", IsRequired = true)]
		public double[]? Matrix6 { get; set; }

		/// <summary>
		/// Writes row-major Sx, Sxy, Tx, Syx, Sy, Ty, which is exactly the order FromRowSpan6 reads
		/// back, so a round trip keeps every coefficient.
		/// </summary>
		public AffineTransform2DSurrogate(in AffineTransform2D m)
			=> Matrix6 = new[] { m.Sx, m.Sxy, m.Tx, m.Syx, m.Sy, m.Ty };

		/// <summary>
		/// Surrogate to affine transformation.
		/// </summary>
		[Pure]
		public AffineTransform2D ToAffineTransform2D()
			=> Matrix6 == null
				? throw new System.InvalidOperationException("Failed to deserialize.")
				: Matrix6.Length != 6
					? throw new System.ArgumentOutOfRangeException(nameof(Matrix6), "Invalid number of items.")
					: AffineTransform2D.FromRowSpan6(Matrix6);
	}
}
