/*
 * Implements IPositionsTracker with no behaviour: it reports zero points, and every method returns
 * without reading its arguments or writing to the arrays it is given. It suits replay of stored
 * results, where tracking does not run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Privenex.Domain.Probes.ComputedReference;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace Privenex.Domain.Computation
{
    internal class NullPositionsTracker : IPositionsTracker
    {
        public int PointCount => 0;

        /// <summary>
        /// Progress is never reported and the cancellation token is never observed.
        /// </summary>
        public void SetReference(IReadOnlyList<ComputedReferenceProbe> referenceProbes, IReadOnlyList<CameraImageB> images, Point3D?[] trackedPositions, IProgress<int> progress, CancellationToken ct)
        {
        }

        /// <summary>
        /// trackedPositions keeps whatever values the caller put in it.
        /// </summary>
        public void Track(IReadOnlyList<CameraImageB> cameraImages, Point3D?[] trackedPositions)
        {
        }

        public void MovePoints(IReadOnlyList<Point3D?> worldPointsToMove)
        {
        }

        public void ResetPoints(IReadOnlyList<CameraImageB> images, IReadOnlyList<Point3D?> worldPointsToReset)
        {
        }

        public void ClearPoints(IReadOnlyCollection<int> clearIndexes)
        {
        }

        public void Dispose()
        {
        }
    }
}
