/*
 * Geometry helpers over Point2D vertex lists: a corner-order test for four-point rectangles, the
 * area of a four-sided polygon from its side and diagonal lengths, and even sampling of points
 * along a closed polygon's boundary. The first two require exactly Consts.QuadrilateralVertexCount
 * vertices. SamplePolygon walks every side, including the closing side, and hands each one to
 * AddSidePoints, which appends into one shared result list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriNor.Types.Geometry;

namespace GalriNor.Types.Utilities
{
    public static class ConvexGeometry
    {
        public static bool AreRectanglePointsOrdered(IReadOnlyList<Point2D> vertices)
        {
            if(vertices.Count != Consts.QuadrilateralVertexCount)
                throw new ArgumentException($"Expected exactly 4 vertices.", nameof(vertices));

            // Slots 2 and 3 are swapped, so the check below needs vertices[0], [1], [2] and [3] to
            // lie nearest the bounding-box corners (x0,y0), (x1,y0), (x1,y1) and (x0,y1), in that
            // order, which is one walk around the box.
            var arr = new[] { vertices[0], vertices[1], vertices[3], vertices[2] };
            var x0 = arr.Min(pt => pt.X);
            var x1 = arr.Max(pt => pt.X);
            var y0 = arr.Min(pt => pt.Y);
            var y1 = arr.Max(pt => pt.Y);

            var left = arr.MinIndexBy(pt => pt.DistanceTo(new Point2D(x0, y0)), out _);
            var top = arr.MinIndexBy(pt => pt.DistanceTo(new Point2D(x1, y0)), out _);
            var right = arr.MinIndexBy(pt => pt.DistanceTo(new Point2D(x0, y1)), out _);
            var bottom = arr.MinIndexBy(pt => pt.DistanceTo(new Point2D(x1, y1)), out _);
            // Each corner's MinIndexBy result must equal its expected slot in arr, or the vertices
            // are reported as out of order.
            return left == 0 && top == 1 && right == 2 && bottom == 3;
        }

        /// <summary>
        /// Computes an area of given quadrilateral.
        /// </summary>
        public static double GetQuadrilateralArea(IReadOnlyList<Point2D> vertices)
        {
            if(vertices.Count != Consts.QuadrilateralVertexCount)
                throw new ArgumentException($"Expected exactly 4 vertices.", nameof(vertices));

            // a to d are consecutive sides and p, q are the diagonals, so the vertices must follow
            // the boundary in order for the formula to hold.
            double a = vertices[0].DistanceTo(vertices[1]);
            double b = vertices[1].DistanceTo(vertices[2]);
            double c = vertices[2].DistanceTo(vertices[3]);
            double d = vertices[3].DistanceTo(vertices[0]);
            double p = vertices[0].DistanceTo(vertices[2]);
            double q = vertices[1].DistanceTo(vertices[3]);
            //https://gamedev.stackexchange.com/a/73845
            //~2x slower, but better numeric stability
            var halfPerim = (a + b + c + d)/2.0;
            // This is Bretschneider's formula in side-diagonal form, area² = (s-a)(s-b)(s-c)(s-d)
            // - ((ac+bd)² - (pq)²)/4, with the difference of squares kept factored. For a unit
            // square, s = 2, left = 1, pppq = 2, p*q = 2 and right = 0, so the area is 1.
            var left = (halfPerim - a) * (halfPerim - b) * (halfPerim - c) * (halfPerim - d);
            var pppq = a*c + b*d;
            var right = (pppq + p*q)*(pppq - p*q) / 4.0;
            return Math.Sqrt(left - right);
        }

        public static List<Point2D> SamplePolygon(IReadOnlyList<Point2D> polygonVertexes, int pointsPerSide)
        {
            Argument.CheckNotNull(polygonVertexes, nameof(polygonVertexes));
            Argument.CheckCondition(polygonVertexes.Count >= 3, nameof(polygonVertexes), "Polygon must have at least 3 vertexes.");
            Argument.CheckCondition(pointsPerSide >= 2, nameof(pointsPerSide), "At least 2 points per side are needed.");
            // Each side contributes pointsPerSide - 1 points, so the list ends with Count *
            // (pointsPerSide - 1) entries; a triangle with 3 points per side gives 6.
            var result = new List<Point2D>(polygonVertexes.Count * pointsPerSide);
            for (int i = 0; i < polygonVertexes.Count - 1; i++)
            {
                var pt0 = polygonVertexes[i];
                var pt1 = polygonVertexes[i + 1];
                AddSidePoints(pt0, pt1, pointsPerSide, result);
            }
            // This is the closing side, from the last vertex back to the first.
            AddSidePoints(polygonVertexes[polygonVertexes.Count - 1], polygonVertexes[0], pointsPerSide, result);
            return result;
        }

        private static void AddSidePoints(Point2D pt0, Point2D pt1, int pointsPerSide, ICollection<Point2D> result)
        {
            var distance = pt0.DistanceTo(pt1);
            // Sample positions i * step run from 0 to distance - step. The position distance
            // itself is not visited, which is why each side adds pointsPerSide - 1 points.
            var step = distance/(pointsPerSide - 1);
            for (var i = 0; i < pointsPerSide - 1; i++)
            {
                var weight0 = LinearInterpolation1D.GetWeight(0.0, distance, i * step);
                var weight1 = 1.0 - weight0;
                // weight0 scales pt0 and weight1 = 1 - weight0 scales pt1, so each point is an
                // affine blend of the two ends; it lies on the segment whenever weight0 is in [0,
                // 1].
                result.Add((pt0 * weight0) + (pt1 * weight1));
            }
        }
    }
}
