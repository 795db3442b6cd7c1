/*
 * Turns a perspective scale derived from calibrated camera observations into a motion remover that
 * scales 3D points. The provider wraps a PerspectiveScaleProvider built from a reference point,
 * the calibrations and a joined mapper. Callers feed it camera pixel points through UpdateFrom and
 * then call TryCreateRemover, which returns null until the wrapped provider reports Info. The
 * remover multiplies points by the scale, and its inverse multiplies them by the reciprocal.
 */
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Mono2D.PerspectiveEvaluator;
using GalriNor.Types.Geometry;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Privenex.Domain.Computation.MotionRemoval
{
	internal class PerspectiveMotionRemoverProvider : IMotionRemoverProvider
	{
		private readonly PerspectiveScaleProvider _provider;

		public double? Z => _provider.Info?.DeltaZ;

		public PerspectiveMotionRemoverProvider(Point2D refPt, double multiplier, 
			PerspectiveEvaluator.EvaluationMethod method,
			JoinedMonoMapper joinedMapper, IReadOnlyList<MonoCalibration> calibrations)
		{
			var perspectiveOptions = new PerspectiveCorrectionOptions
			{
				Method = method,
				Multiplier = multiplier
			};

			// Construction throws instead of keeping a null provider, so every later member can
			// dereference _provider without a check.
			_provider = PerspectiveScaleProvider.TryCreate(refPt, calibrations, joinedMapper, perspectiveOptions)
				?? throw new InvalidOperationException("Failed to create PerspectiveRemover.");
		}

		public void UpdateFrom(IReadOnlyList<Point2D?> cameraPtsPx)
		{
			_provider.UpdateFrom(cameraPtsPx);
		}

		public IMotionRemover TryCreateRemover()
		{
			if (_provider.Info == null) return null;

			// The scale is copied into the new remover, so later UpdateFrom calls change only
			// removers created after them.
			return new PerspectiveMotionRemover(_provider.Info.Value.Scale);
		}

		public override string ToString()
		{
			return _provider.ToString();
		}
	}

	internal class PerspectiveMotionRemover : IMotionRemover
	{
		private readonly double _scale;
		private readonly double _invScale;

		public PerspectiveMotionRemover(double scale)
		{
			// A zero scale would make the reciprocal infinite, and a negative one would mirror
			// points through the origin.
			if (scale <= 0)
				throw new ArgumentOutOfRangeException(nameof(scale), "Scale must be positive.");

			_scale = scale;
			_invScale = 1 / scale;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Point3D? Transform(Point3D? point)
		{
			// A null point stays null through the lifted nullable multiplication.
			return point * _scale;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Point3D? InverseTransform(Point3D? point)
		{
			return point * _invScale;
		}

		public override string ToString()
		{
			return $"Scale={_scale:F6}";
		}
	}
}
