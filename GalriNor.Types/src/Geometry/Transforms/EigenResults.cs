using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
	/// <summary>
	/// Results of eigenvalues and eigenvectors for the matrix A.
	/// Let lambda = <see cref="E1Value" /> and x = <see cref="E1Vector" /> then
	/// Ax = lambda * x
	/// </summary>
	public readonly struct EigenResult2D
	{
		/// <summary>
		/// Eigenvalue paired with E1Vector.
		/// </summary>
		public readonly double E1Value;

		public readonly double E2Value;

		public readonly Vector2D E1Vector;

		/// <summary>
		/// Normal vector of <see cref="E1Vector" />.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "RedundantVerbatimPrefix")]
		public Vector2D E2Vector => E1Vector.GetNormal();

		/// <summary>
		/// E2Vector is derived from E1Vector and not stored, so E2Value must belong to the
		/// direction normal to E1Vector.
		/// </summary>
		public EigenResult2D(double e1Value, double e2Value, Vector2D e1Vector)
		{
			E1Value = e1Value;
			E2Value = e2Value;
			E1Vector = e1Vector;
		}

		/// <inheritdoc />
		public override string ToString()
			=> $@"E1={E1Value:0.###}[{E1Vector}] E2={E2Value:0.###}[{E2Vector}]";
	}

	/// <summary>
	/// Results of eigenvalues and eigenvectors for the symmetric matrix.
	/// Let lambda = <see cref="E1Value" /> and x = <see cref="E1UnitVector" /> then
	/// Ax = lambda * x
	/// </summary>
	public readonly struct EigenResult3D
	{
		/// <summary>
		/// E3Value is not stored; it is always derived as -(E1Value + E2Value), so this struct fits
		/// only matrices whose eigenvalues sum to zero.
		/// </summary>
		public readonly double E1Value;

		public readonly double E2Value;

		/// <summary>
		/// E3UnitVector is the cross product of the two stored vectors, so it has unit length only
		/// when they are unit length and orthogonal.
		/// </summary>
		public readonly Vector3D E1UnitVector;

		public readonly Vector3D E2UnitVector;

		/// <summary>
		/// Third eigenvalue, computed on the assumption that all eigenvalues sum to zero.
		/// </summary>
		public EigenResult3D(double e1Value, double e2Value, Vector3D e1UnitVector, Vector3D e2UnitVector)
		{
			E1Value = e1Value;
			E2Value = e2Value;
			E1UnitVector = e1UnitVector;
			E2UnitVector = e2UnitVector;
		}

		public double E3Value { [Pure] get => -(E1Value + E2Value); }

		/// <summary>
		/// Vector normal to eigen vectors. It is eigen vector for null eigenvalue.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "RedundantVerbatimPrefix")]
		public Vector3D E3UnitVector => E1UnitVector.Cross(E2UnitVector);

		/// <inheritdoc />
		public override string ToString()
			=> $@"E1={E1Value:0.###}[{E1UnitVector}] E2={E2Value:0.###}[{E2UnitVector}]";
	}
}
