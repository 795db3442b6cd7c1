using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
	public readonly partial struct AffineTransform2D
	{
		/// <summary>
		/// Constructs the transformation from the two columns of the linear part and the translation.
		/// </summary>
		public AffineTransform2D(Vector2D xCol, Vector2D yCol, Vector2D tVec2)
			: this(new Mat2D(xCol, yCol), tVec2)
		{
		}

		/// <inheritdoc />
		public bool IsPureTranslation => Mat2 == Mat2D.Identity;

		/// <inheritdoc />
		[MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
		public Point2D Map(Point2D pt) => (Point2D)(Mat2 * (Vector2D)pt + TVec2);

		/// <summary>
		/// The transformation that applies <paramref name="other" /> first and then this one.
		/// </summary>
		[Pure]
		public AffineTransform2D Compose(in AffineTransform2D other)
			=> new AffineTransform2D(Mat2 * other.Mat2, Mat2 * other.TVec2 + TVec2);
	}
}
