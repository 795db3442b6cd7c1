using System;
using System.Collections.Generic;
using Privenex.Domain.Probes.ComputedReference;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Computes points between the frames.
	/// </summary>
	interface IPositionsTracker : IDisposable
	{
		/// <summary>
		/// Point count to provide =Privenex.ReferenceProbes.Count;
		/// </summary>
		int PointCount { get; }

		/// <summary>
		/// Sets reference. It is check that points are not inside of the pipe, throws an exception otherwise.
		/// </summary>
		/// <param name="referenceProbes"></param>
		/// <param name="images"></param>
		/// <param name="progress"></param>
		/// <param name="ct"></param>
		/// <param name="trackedPositions"></param>
		void SetReference(IReadOnlyList<ComputedReferenceProbe> referenceProbes, IReadOnlyList<CameraImageB> images, Point3D?[] trackedPositions, IProgress<int> progress, System.Threading.CancellationToken ct);

		/// <summary>
		/// Computes positions of points in images.
		/// </summary>
		/// <param name="cameraImages"></param>
		/// <param name="trackedPositions"></param>
		void Track(IReadOnlyList<CameraImageB> cameraImages, Point3D?[] trackedPositions);

		/// <summary>
		/// Moves the points to a new location. Garbage in-garbage out.
		/// If the point (also matcher) is not found (old searches are kept if new search fails), recomputation is needed.
		/// </summary>
		/// <param name="worldPointsToMove"></param>
		void MovePoints(IReadOnlyList<Point3D?> worldPointsToMove);

		/// <summary>
		/// Resets the given probes in the last used images, can be used to correct the position of the probe when the tracker fails to get the point right, e.g., when the match is not global enough or changes too much.
		/// </summary>
		/// <param name="images"></param>
		/// <param name="worldPointsToReset"></param>
		void ResetPoints(IReadOnlyList<CameraImageB> images, IReadOnlyList<Point3D?> worldPointsToReset);
		/// <summary>
		/// Clears the indexed probes.
		/// </summary>
		/// <param name="clearIndexes"></param>
		void ClearPoints(IReadOnlyCollection<int> clearIndexes);
	}
}
