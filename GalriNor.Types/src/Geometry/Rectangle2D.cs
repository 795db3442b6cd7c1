/*
 * Defines an axis-aligned double-precision rectangle stored as a corner (X, Y) plus a non-negative
 * Width and Height, with the opposite edges derived as XMax and YMax. As a readonly struct it is
 * never changed in place: every grow, scale, union or intersection builds a new value through the
 * constructor, so each result is checked for negative size again. Static factories build bounding
 * boxes from point sets. Edges from GetEdges feed the line-intersection and polygon tests, and
 * center plus half-extent vectors feed the distance bounds. ToRectangle2I maps the result onto the
 * inclusive-bounds integer rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;

namespace GalriNor.Types.Geometry
{
    /// <summary>
    /// Double precision rectangle.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Rectangle2D", Namespace = "")]
    public readonly struct Rectangle2D : IApproxEquatable<Rectangle2D>
    {
        [DataMember(Name = "X", IsRequired = true)]
        public readonly double X;

        [DataMember(Name = "Y", IsRequired = true)]
        public readonly double Y;

        [DataMember(Name = "Width", IsRequired = true)]
        public readonly double Width;

        [DataMember(Name = "Height", IsRequired = true)]
        public readonly double Height;

        /// <summary>
        /// Both edges are inside the rectangle, so a zero-width rectangle has XMax == X and still
        /// contains points on that line under ContainsInclusive.
        /// </summary>
        public double XMax => X + Width;

        public double YMax => Y + Height;

        /// <summary>
        /// "Top" is the smaller Y and "Bottom" is YMax, so the corner names assume y grows
        /// downward.
        /// </summary>
        public Point2D TopLeft => new Point2D(X, Y);

        public Point2D TopRight => new Point2D(XMax, Y);

        public Point2D BottomLeft => new Point2D(X, YMax);

        public Point2D BottomRight => new Point2D(XMax, YMax);

        public double Area => Width * Height;

        /// <summary>
        /// Only the size is checked; negative width or height throws, while x and y may be any
        /// value.
        /// </summary>
        public Rectangle2D(double x, double y, double width, double height)
        {
            if (width < 0.0f)
                throw new ArgumentOutOfRangeException(nameof(width));

            if (height < 0.0f)
                throw new ArgumentOutOfRangeException(nameof(height));

            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// The size is the corner difference, so a bottomRight that lies left of or above topLeft
        /// makes the main constructor throw.
        /// </summary>
        public Rectangle2D(Point2D topLeft, Point2D bottomRight)
            : this(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y)
        {
        }

        public Rectangle2D(double width, double height)
            : this(0, 0, width, height)
        {
        }

        /// <summary>
        /// Finds the bounding box in one pass, starting min at MaxValue and max at MinValue so the
        /// first point sets all four. The count is checked only after the loop because the
        /// enumerable is walked just once. Example: (1,5) and (4,2) give X=1, Y=2, Width=3,
        /// Height=3. A single point gives a zero-size rectangle.
        /// </summary>
        public static Rectangle2D CreateFromPoints(IEnumerable<Point2D> boundaryPts)
        {
            if (boundaryPts == null)
                throw new ArgumentNullException(nameof(boundaryPts));

            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;

            int ptCount = 0;

            foreach (Point2D pt in boundaryPts)
            {
                if (minX > pt.X)
                    minX = pt.X;

                if (maxX < pt.X)
                    maxX = pt.X;

                if (minY > pt.Y)
                    minY = pt.Y;

                if (maxY < pt.Y)
                    maxY = pt.Y;

                ptCount++;
            }

            if (ptCount == 0)
                throw new ArgumentException("At least 1 point is needed.", nameof(boundaryPts));

            return new Rectangle2D(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Same bounding box as CreateFromPoints, using only X and Y of each point; Z is ignored.
        /// </summary>
        public static Rectangle2D CreateFromPointsXy(IEnumerable<Point3D> boundaryPts)
        {
            if (boundaryPts == null)
                throw new ArgumentNullException(nameof(boundaryPts));

            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;

            int ptCount = 0;

            foreach (Point3D pt in boundaryPts)
            {
                if (minX > pt.X)
                    minX = pt.X;

                if (maxX < pt.X)
                    maxX = pt.X;

                if (minY > pt.Y)
                    minY = pt.Y;

                if (maxY < pt.Y)
                    maxY = pt.Y;

                ptCount++;
            }

            if (ptCount == 0)
                throw new ArgumentException("At least 1 point is needed.", nameof(boundaryPts));

            return new Rectangle2D(minX, minY, maxX - minX, maxY - minY);
        }

        public Line2D[] GetEdges()
        {
            // Edge order is left, right, top, bottom; GetLineIntersections and
            // IsRectangleInsidePolygon walk all four.
            return new[]
            {
                new Line2D(TopLeft, BottomLeft),
                new Line2D(TopRight, BottomRight),
                new Line2D(TopLeft, TopRight),
                new Line2D(BottomLeft, BottomRight)
            };
        }

        public Point2D GetCenterPoint()
        {
            return new Point2D(X + 0.5f * Width, Y + 0.5f * Height);
        }

        /// <summary>
        /// Half of Width and Height, so center ± extent gives the two edges;
        /// GetMinMaxSquaredDistance relies on this.
        /// </summary>
        public Vector2D GetExtentVector()
        {
            return new Vector2D(0.5f * Width, 0.5f * Height);
        }

        public Rectangle2D GetGrownBy(double xAdditionSingleSide, double yAdditionSingleSide)
        {
            // Each addition is applied to both sides, so the size grows by twice the value.
            // Example: (0,0,10,4) grown by (1,2) gives (-1,-2,12,8). Negative additions shrink,
            // and shrinking past zero size throws in the constructor.
            return new Rectangle2D(
                X - xAdditionSingleSide,
                Y - yAdditionSingleSide,
                Width + 2.0f * xAdditionSingleSide,
                Height + 2.0f * yAdditionSingleSide);
        }

        public Rectangle2D GetGrownBy(double eachSideAddition)
        {
            return GetGrownBy(eachSideAddition, eachSideAddition);
        }

        public Rectangle2D GetScaledBy(double scale)
        {
            // Scales about the center: each side moves by half the size change. Example: Width 10
            // and scale 1.5 give halfGrowX 2.5, so X moves left by 2.5 and Width becomes 15. A
            // negative scale gives a negative size and throws.
            var growBy = scale * Width;

            var halfGrowX = (growBy - Width) / 2.0f;

            growBy = scale * Height;

            var halfGrowY = (growBy - Height) / 2.0f;

            return GetGrownBy(halfGrowX, halfGrowY);
        }

        public Rectangle2I ToRectangle2I()
        {
            // The minimum goes through FastFloor and the maximum through FastCeil before building
            // the integer rectangle.
            var minX = X.FastFloor();
            var minY = Y.FastFloor();

            var maxX = XMax.FastCeil();
            var maxY = YMax.FastCeil();

            // Rectangle2I has inclusive bounds (XMax = X + Width - 1), so the +1 makes its XMax
            // and YMax equal maxX and maxY.
            return new Rectangle2I(minX, minY, maxX - minX + 1, maxY - minY + 1);
        }

        /// <summary>
        /// Returns the points of the rectangle corners in <b>counter clock wise</b> order.
        /// Depending on the coordinate system (x to right, y upwards or downwards) this may span a clock wise path.
        /// </summary>
        public Point2D[] ToCcwPoints()
        {
            // Starts at (X, Y) and walks along the Y edge first, then XMax, YMax and back along X.
            return new[]
            {
                new Point2D(X, Y),
                new Point2D(XMax, Y),
                new Point2D(XMax, YMax),
                new Point2D(X, YMax)
            };
        }

        /// <summary>
        /// Walks the perimeter clockwise from (X, Y) with roughly equal spacing. nx and ny count
        /// points on a horizontal or vertical side, both corners included and never fewer than 2.
        /// Each side emits all its points except the last corner, which starts the next side, so
        /// corners are not repeated. Example: Width 10, Height 5 and maxPointCount 7 give spacing
        /// 5, nx = ny = 2, and the four corners.
        /// </summary>
        public List<Point2D> GenerateBoundaryPoints(int maxPointCount)
        {
            if (maxPointCount < 4)
                throw new ArgumentException(
                    "At least 4 points are required to define the rectangle.");

            var len = 2 * (Width + Height);

            var desiredLen = len / (maxPointCount - 1);

            int nx = Math.Max((int) Math.Ceiling(Width / desiredLen), 2);
            int ny = Math.Max((int) Math.Ceiling(Height / desiredLen), 2);

            var dX = Width / (nx - 1);
            var dY = Height / (ny - 1);

            // (nx - 1) + (ny - 1) + (nx - 1) + (ny - 1) = 2 * (nx + ny - 2)
            var pts = new List<Point2D>(2 * (nx + ny - 2));

            for (int i = 0; i < nx - 1; i++)
                pts.Add(new Point2D(X + i * dX, Y));

            for (int i = 0; i < ny - 1; i++)
                pts.Add(new Point2D(XMax, Y + i * dY));

            // The bottom and left sides run backwards so the points stay in one continuous order
            // around the boundary.
            for (int i = nx - 1; i >= 1; i--)
                pts.Add(new Point2D(X + i * dX, YMax));

            for (int i = ny - 1; i >= 1; i--)
                pts.Add(new Point2D(X, Y + i * dY));

            return pts;
        }

        public List<Point2D> GetLineIntersections(ImplicitLine2D line)
        {
            // The implicit line is cut to a finite segment reaching 10 units past the rectangle on
            // the axis IsMoreHorizontal selects. It is then intersected with each edge, and the
            // null results for edges it misses are dropped.
            Line2D longSegment;

            if (line.IsMoreHorizontal)
            {
                var minX = X - 10.0f;
                var maxX = XMax + 10.0f;

                longSegment = new Line2D(line.GetPointForHorizontalLine(minX), line.GetPointForHorizontalLine(maxX));
            }
            else
            {
                var minY = Y - 10.0f;
                var maxY = YMax + 10.0f;

                longSegment = new Line2D(line.GetPointForVerticalLine(minY), line.GetPointForVerticalLine(maxY));
            }

            return GetEdges().Select(e => e.GetSegmentIntersection(longSegment)).Where(pt => pt != null).Select(
                pt => pt.Value).ToList();
        }

        /// <summary>
        /// Boundary points count as inside; ContainsExclusive below excludes them.
        /// </summary>
        public bool ContainsInclusive(Point2D point)
        {
            return point.X >= X && point.X <= XMax &&
                   point.Y >= Y && point.Y <= YMax;
        }

        public bool ContainsExclusive(Point2D point)
        {
            return point.X > X && point.X < XMax &&
                   point.Y > Y && point.Y < YMax;
        }

        /// <summary>
        /// Smallest rectangle covering both inputs, including any gap between them.
        /// </summary>
        public static Rectangle2D Union(in Rectangle2D a, in Rectangle2D b)
        {
            double left = Math.Min(a.X, b.X);

            double right = Math.Max(a.X + a.Width, b.X + b.Width);

            double minY = Math.Min(a.Y, b.Y);

            double maxY = Math.Max(a.Y + a.Height, b.Y + b.Height);

            return new Rectangle2D(left, minY, right - left, maxY - minY);
        }

        public Rectangle2D Union(in Rectangle2D other)
        {
            return Rectangle2D.Union(this, other);
        }

        /// <summary>
        /// The overlap must have positive width and height; rectangles that only touch along an
        /// edge or at a corner return null. Example: (0,0,2,2) and (1,1,2,2) give (1,1,1,1).
        /// </summary>
        public static Rectangle2D? IntersectWith(in Rectangle2D rect, in Rectangle2D otherRect)
        {
            double minX = Math.Max(rect.X, otherRect.X);
            double maxX = Math.Min(rect.XMax, otherRect.XMax);

            double minY = Math.Max(rect.Y, otherRect.Y);
            double maxY = Math.Min(rect.YMax, otherRect.YMax);

            var width = maxX - minX;
            var height = maxY - minY;

            if (width > 0 && height > 0)
            {
                return new Rectangle2D(minX, minY, width, height);
            }

            return null;
        }

        public Rectangle2D? IntersectWith(in Rectangle2D otherRect)
        {
            return Rectangle2D.IntersectWith(this, otherRect);
        }

        /// <summary>
        /// Returns false once a polygon vertex lies strictly inside the rectangle or a polygon edge
        /// passes the internal intersection test against a rectangle edge. The modulo closes the
        /// polygon from the last vertex back to the first. An empty polygon skips the loop and
        /// returns true.
        /// </summary>
        public static bool IsRectangleInsidePolygon(Rectangle2D rect, IReadOnlyList<Point2D> simplePolygon)
        {
            Line2D[] rectEdges = rect.GetEdges();

            for (int i = 0; i < simplePolygon.Count; i++)
            {
                Point2D polyA = simplePolygon[i];
                Point2D polyB = simplePolygon[(i + 1) % simplePolygon.Count];

                if (rect.ContainsExclusive(polyA))
                    return false;

                var polygonEdge = new Line2D(polyA, polyB);

                for (int j = 0; j < rectEdges.Length; j++)
                {
                    if (Line2D.DoLinesIntersectInternal(polygonEdge, rectEdges[j]))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns two squared distances. Depending on how the boxes are placed, the distances will vary.
        /// <p>Let dx and dy be the distances of the rectangles in x- resp. y-dimension if we were to project them to the corresponding axis.
        /// If they are overlapping in this dimension, the distance is 0. The distances in the two dimension are then combined to produce the
        /// 2D distance as usual. This latter distance is the lower bounds for the distances between the points in the rects.</p>
        /// <p>By measuring projections onto the x-axis and y-axis separately, two distances can be determined by shifting paralell with these axes
        /// until one of the boxes are touching the other. This roughly represents the minimum and maximum <b>2D</b> distance that the two boxes
        /// can have with respect to all points in the boxes. Therefore, the first distance can be used to rule out box pairs that are farther away
        /// than an existing distance. The second distance is useful to determine a guaranteed distance (an upper bounds for a distance).</p>
        /// </summary>
        public static (double minSquared, double maxSquared) GetMinMaxSquaredDistance(in Rectangle2D a, in Rectangle2D b)
        {
            var ptA = a.GetCenterPoint();
            var ptB = b.GetCenterPoint();

            var extentVectorA = a.GetExtentVector();
            var extentVectorB = b.GetExtentVector();

            // Per axis, the gap is the center distance minus the summed half extents, clamped at 0
            // when the projections overlap. The far bound adds them instead. Example: (0,0,2,2)
            // and (5,0,2,2) have centers 5 apart in x and 0 in y with summed extents (2,2), giving
            // min (3,0) and max (7,2), so minSquared 9 and maxSquared 53.
            var diff = ptA - ptB;

            var sumExtentVec = extentVectorA + extentVectorB;

            var xAbs = Math.Abs(diff.X);
            var yAbs = Math.Abs(diff.Y);

            var minDistX = Math.Max(0, xAbs - sumExtentVec.X);
            var minDistY = Math.Max(0, yAbs - sumExtentVec.Y);

            var maxDistX = xAbs + sumExtentVec.X;
            var maxDistY = yAbs + sumExtentVec.Y;

            var minSquared = minDistX * minDistX + minDistY * minDistY;
            var maxSquared = maxDistX * maxDistX + maxDistY * maxDistY;

            return (minSquared, maxSquared);
        }

        public (double minSquared, double maxSquared) GetMinMaxSquaredDistance(in Rectangle2D other)
        {
            return GetMinMaxSquaredDistance(this, other);
        }

        /// <inheritdoc />
        public bool AlmostEqual(Rectangle2D other, double epsilon = MathUtilities.Eps1EM6)
        {
            // Each of the four fields must be within epsilon on its own; no combined distance is
            // used.
            return Math.Abs(X - other.X) <= epsilon && Math.Abs(Y - other.Y) <= epsilon &&
                   Math.Abs(Width - other.Width) <= epsilon && Math.Abs(Height - other.Height) <= epsilon;
        }

        public override string ToString()
        {
            // At most three decimal places, with trailing zeros dropped.
            return $"[{X:0.###}, {Y:0.###}; {Width:0.###}, {Height:0.###}]";
        }
    }
}
