/*
 * Tracks the full point list as two groups with separate tensile trackers. A reorderer splits the
 * tracked positions into groups A and B, each tracker corrects its own group, and the reorderer
 * joins the corrected groups back into one full-size array. Points to reset are gathered and
 * joined the same way. All buffers are allocated once and reused, so CorrectedPoints is
 * overwritten by each PredictPositions call.
 */
using System.Collections.Generic;
using Privenex.Domain.Computation.PointReordering;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes.Reference.Common;
using GalriNor.Tracking.TensileTracker;
using GalriNor.Types.Geometry;
using TensileTrackerOptions = Privenex.Domain.Probes.Reference.Common.TensileTrackerOptions;

namespace Privenex.Domain.Probes.Services
{
	public class TransLineTensileTracker
	{
		private readonly TransLinePointReorderer _reorderer;
		private readonly Point3D?[] _groupA;
		private readonly Point3D?[] _groupB;
		private readonly Point3D?[] _resetA;
		private readonly Point3D?[] _resetB;
		private readonly Point3D?[] _correctedPoints;

		private readonly ITensileTracker _trackerA;
		private readonly ITensileTracker _trackerB;

		public IReadOnlyList<Point3D?> CorrectedPoints => _correctedPoints;

		private TransLineTensileTracker(TransLinePointReorderer reorderer, ITensileTracker trackerA, ITensileTracker trackerB)
		{
			_reorderer = reorderer;
			// Both groups share the reorderer's group size, and the joined output has its total
			// point count.
			_groupA = new Point3D?[_reorderer.GroupPointCount];
			_groupB = new Point3D?[_reorderer.GroupPointCount];
			_resetA = new Point3D?[_reorderer.GroupPointCount];
			_resetB = new Point3D?[_reorderer.GroupPointCount];
			_correctedPoints = new Point3D?[_reorderer.TotalPointCount];

			_trackerA = trackerA;
			_trackerB = trackerB;
		}

		public static TransLineTensileTracker TryCreate(
			bool isAxialLineTracked,
			int totalPointCount,
			TensileTrackerOptions options,
			IValueConverter valueConverter,
			bool is3D)
		{
			var reorderer = new TransLinePointReorderer(isAxialLineTracked, totalPointCount);

			var trackerA = options.TryCreateTensileTracker(reorderer.GroupPointCount, valueConverter, is3D);
			var trackerB = options.TryCreateTensileTracker(reorderer.GroupPointCount, valueConverter, is3D);

			// Both trackers are required; if either one cannot be created, the result is null
			// instead of a half-working tracker.
			return trackerA == null || trackerB == null
				? null
				: new TransLineTensileTracker(reorderer, trackerA, trackerB);
		}

		public void PredictPositions(double timeStampSeconds, IReadOnlyList<Point3D?> trackedPositions)
		{
			// Splitting fills the reused group buffers before either tracker runs.
			_reorderer.Split(trackedPositions, _groupA, _groupB);

			_trackerA.PredictPositions(timeStampSeconds, _groupA);
			_trackerB.PredictPositions(timeStampSeconds, _groupB);

			// The join reads each tracker's corrected points only after both predictions have
			// finished.
			_reorderer.Join(_trackerA.CorrectedPoints, _trackerB.CorrectedPoints, _correctedPoints);
		}

		public void GetPointsToReset(IList<Point3D?> resetPoints)
		{
			_trackerA.GetPointsToReset(_resetA);
			_trackerB.GetPointsToReset(_resetB);
			// Joins directly into the caller's list instead of an internal buffer.
			_reorderer.Join(_resetA, _resetB, resetPoints);
		}
	}
}
