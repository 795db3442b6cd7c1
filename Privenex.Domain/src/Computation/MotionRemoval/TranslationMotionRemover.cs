/*
 * Removes translation motion by shifting 3D points by the scaled offset between a fixed reference
 * point and the latest observed point. The provider keeps the point passed to UpdateFrom.
 * TryCreateRemover builds a remover from (observed − reference) × multiplier, or returns null
 * while no point is held.
 */
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using System.Runtime.CompilerServices;

namespace Privenex.Domain.Computation.MotionRemoval
{
	internal class TranslationMotionRemoverProvider : IMotionRemoverProvider
	{
		private readonly Point3D _refPt;
		private readonly double _multiplier;

		private Point3D? _defPt;

		public double? Z => _defPt?.Z;

		public TranslationMotionRemoverProvider(Point3D refPt, double multiplier)
		{
			_refPt = refPt;
			_multiplier = multiplier;
		}

		public void UpdateFrom(Point3D? defPt)
		{
			_defPt = defPt;
		}

		public IMotionRemover TryCreateRemover()
		{
			var diffVector = GetDeltaVector();

			if (diffVector == null)
				return null;


			return new TranslationMotionRemover(diffVector.Value);
		}

		private Vector3D? GetDeltaVector()
		{
			// Lifted operators give null when _defPt is null. For example, reference (0,0,0),
			// observed (1,2,0) and multiplier 0.5 give (0.5,1,0).
			return (_defPt - _refPt) * _multiplier;
		}

		public override string ToString()
		{
			return $"RefPt={_refPt} DefPt={_defPt} Multiplier={_multiplier:F6}";
		}
	}

	internal class TranslationMotionRemover : IMotionRemover
	{
		private readonly Vector3D _deltaVector;

		public TranslationMotionRemover(Vector3D deltaVector)
		{
			_deltaVector = deltaVector;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Point3D? Transform(Point3D? point)
		{
			// Transform subtracts the delta and InverseTransform adds it back, so applying both
			// returns the point up to rounding.
			return point - _deltaVector;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Point3D? InverseTransform(Point3D? point)
		{
			return point + _deltaVector;
		}

		public override string ToString()
		{
			return $"DeltaVector={_deltaVector}";
		}
	}

}
