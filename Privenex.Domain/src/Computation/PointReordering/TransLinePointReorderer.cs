/*
 * Splits an interleaved list of points into two equal groups and joins them back. Even positions
 * go to group A in order, and odd positions go to group B. When the axial line is tracked, group B
 * is rotated so that position 1 comes last; otherwise it keeps its order. Split and Join use the
 * same index mapping, so Join restores the list that Split took apart.
 */
using GalriNor.Types.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Privenex.Domain.Computation.PointReordering
{
	/// <summary>
	/// "TransLine*" = Transversal tracking with Axial line
	/// </summary>
	[ImmutableObject(true)]
	public class TransLinePointReorderer
	{
		public bool IsAxialLineTracked { get; }
		public int GroupPointCount { get; }
		public int TotalPointCount => 2 * GroupPointCount;

		public TransLinePointReorderer(bool isAxialLineTracked, int totalPointCount)
		{
			IsAxialLineTracked = isAxialLineTracked;
			// The count is halved before the odd check. An odd count throws, so TotalPointCount
			// equals the count that was accepted.
			GroupPointCount = totalPointCount / 2;
			if (totalPointCount % 2 == 1)
				throw new ArgumentOutOfRangeException(nameof(totalPointCount), "Number of reference TransLine points must be even.");
		}

		public void Split(IReadOnlyList<Point3D?> allPoints, IList<Point3D?> groupA, IList<Point3D?> groupB)
		{
			// The group lists must already have GroupPointCount entries, because entries are
			// overwritten by index and not added.
			CheckCounts(allPoints.Count, groupA.Count, groupB.Count);

			for (int i = 0; i < groupA.Count; i++)
				groupA[i] = allPoints[2 * i];
			if (IsAxialLineTracked)
			{
				// Example with 6 points: group B receives positions 3, 5 and then 1.
				for (int i = 0; i < groupB.Count - 1; i++)
					groupB[i] = allPoints[2 * i + 3];
				groupB[groupB.Count - 1] = allPoints[1];
			}
			else
			{
				for (int i = 0; i < groupB.Count; i++)
					groupB[i] = allPoints[2 * i + 1];
			}
		}

		public void Join(IReadOnlyList<Point3D?> groupA, IReadOnlyList<Point3D?> groupB, IList<Point3D?> allPoints)
		{
			CheckCounts(allPoints.Count, groupA.Count, groupB.Count);

			for (int i = 0; i < groupA.Count; i++)
				allPoints[2 * i] = groupA[i];
			if (IsAxialLineTracked)
			{
				// This mirrors Split's rotation, so group B's last entry goes back to position 1.
				for (int i = 0; i < groupB.Count - 1; i++)
					allPoints[2 * i + 3] = groupB[i];
				allPoints[1] = groupB[groupB.Count - 1];
			}
			else
			{
				for (int i = 0; i < groupB.Count; i++)
					allPoints[2 * i + 1] = groupB[i];
			}
		}

		private void CheckCounts(int allPointsCount, int countGroupA, int countGroupB)
		{
			if (allPointsCount != TotalPointCount)
				throw new ArgumentOutOfRangeException(nameof(allPointsCount), "Incorrect number of points.");
			if (countGroupA != GroupPointCount)
				throw new ArgumentOutOfRangeException(nameof(countGroupA), "Incorrect number of points.");
			if (countGroupB != GroupPointCount)
				throw new ArgumentOutOfRangeException(nameof(countGroupB), "Incorrect number of points.");
		}
	}
}
