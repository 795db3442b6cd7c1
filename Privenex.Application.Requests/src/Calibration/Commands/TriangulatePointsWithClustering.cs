using System.Collections.Generic;
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	/// <summary>
	/// Builds a triangle mesh over image points, joining only points that lie in the same cluster.
	/// </summary>
	public class TriangulatePointsWithClustering : IRequest<List<PlaneIndexedTriangle>>
	{
		public TriangulatePointsWithClustering(IReadOnlyList<Point2D> imagePointsPx, double clusteringFactor, int templateSide, bool onlyLargestCluster = false)
		{
			ImagePointsPx = imagePointsPx;
			ClusteringFactor = clusteringFactor;
			TemplateSide = templateSide;
			OnlyLargestCluster = onlyLargestCluster;
		}

		public IReadOnlyList<Point2D> ImagePointsPx { get; }

		public double ClusteringFactor { get; }

		public int TemplateSide { get; }

		public bool OnlyLargestCluster { get; }
	}
}
