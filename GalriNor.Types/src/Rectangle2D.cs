using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    /// <summary>Floating point (inexact) implementation of a 2D rectangle.</summary>
    [Serializable]
    [DataContract(Name = "Rectangle2D", Namespace = "")]
    public readonly struct Rectangle2D : IApproxEquatable<Rectangle2D>
    {
        /// <summary>Empty <see cref="Rectangle2D"/> at zero.</summary>
        public static readonly Rectangle2D Empty = new Rectangle2D(0, 0, 0, 0);

        /// <summary>Min value of the X coordinate.</summary>
        [DataMember(Name = "X", IsRequired = true)]
        public readonly double X;

        /// <summary>Min value of the Y coordinate.</summary>
        [DataMember(Name = "Y", IsRequired = true)]
        public readonly double Y;

        /// <summary>Width of the rectangle in X direction.</summary>
        [DataMember(Name = "Width", IsRequired = true)]
        public readonly double Width;

        /// <summary>Height of the rectangle in Y direction.</summary>
        [DataMember(Name = "Height", IsRequired = true)]
        public readonly double Height;

        /// <summary>X value of the right side of the rectangle, ie. >= any returned X value.</summary>
        public double XMax => X + Width;

        /// <summary>Y value of the bottom side of the rectangle, ie. >= any returned Y value.</summary>
        public double YMax => Y + Height;

        /// <summary>
        /// Top left point of the rectangle, same as (<see cref="X"/>, <see cref="Y"/>).
        /// </summary>
        public Point2D TopLeft => new Point2D(X, Y);

        /// <summary>
        /// Top right point of the rectangle, same as (<see cref="XMax"/>, <see cref="Y"/>).
        /// </summary>
        public Point2D TopRight => new Point2D(XMax, Y);

        /// <summary>
        /// Bottom left point of the rectangle, same as (<see cref="X"/>, <see cref="YMax"/>).
        /// </summary>
        public Point2D BottomLeft => new Point2D(X, YMax);

        /// <summary>
        /// Bottom right point of the rectangle, same as (<see cref="XMax"/>, <see cref="YMax"/>).
        /// </summary>
        public Point2D BottomRight => new Point2D(XMax, YMax);

        /// <summary>
        /// The total area of the rectangle as defined by <see cref="Width"/> * <see cref="Height"/>.
        /// </summary>
        public double Area => Width * Height;

        /// <summary>Initializes a new instance of <see cref="Rectangle2D"/>.</summary>
        /// <param name="x">The X position of the top left corner.</param>
        /// <param name="y">The Y position of the top left corner.</param>
        /// <param name="width">The width of the rectangle.</param>
        /// <param name="height">The height of the rectangle.</param>
        public Rectangle2D(double x, double y, double width, double height)
        {
            // Negative sizes are rejected, so every Rectangle2D has XMax >= X and YMax >= Y; NaN
            // passes these checks.
            if (width < 0.0) { throw new ArgumentOutOfRangeException(nameof(width)); }
            if (height < 0.0) { throw new ArgumentOutOfRangeException(nameof(height)); }
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>Initializes a new instance of <see cref="Rectangle2D"/>.</summary>
        /// <param name="topLeft">The position of the top left corner.</param>
        /// <param name="bottomRight">The position of the bottom right corner.</param>
        public Rectangle2D(Point2D topLeft, Point2D bottomRight)
            : this(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y)
        { }

        /// <summary>Initializes a new instance of <see cref="Rectangle2D"/>.</summary>
        /// <param name="width">The width of the rectangle.</param>
        /// <param name="height">The height of the rectangle.</param>
        public Rectangle2D(double width, double height) : this(0, 0, width, height) { }

        /// <summary>
        /// Create a new <see cref="Rectangle2D"/> from one or more <see cref="Point2D"/>
        /// such that all given points are within the rectangle.
        /// </summary>
        /// <param name="boundaryPts">One or more <see cref="Point2D"/>.</param>
        /// <returns>New <see cref="Rectangle2D"/>.</returns>
        public static Rectangle2D CreateFromPoints(IEnumerable<Point2D> boundaryPts)
        {
            if (boundaryPts == null) { throw new ArgumentNullException(nameof(boundaryPts)); }

            // min and max start at the extreme values so that the first point replaces both.
            var min   = new Point2D(double.MaxValue, double.MaxValue);
            var max   = new Point2D(double.MinValue, double.MinValue);
            var count = 0;
            foreach (var pt in boundaryPts)
            {
                // Each axis is updated independently, so min and max need not be input points.
                if (min.X > pt.X) { min = new Point2D(pt.X, min.Y); }

                if (max.X < pt.X) { max = new Point2D(pt.X, max.Y); }

                if (min.Y > pt.Y) { min = new Point2D(min.X, pt.Y); }

                if (max.Y < pt.Y) { max = new Point2D(max.X, pt.Y); }

                count++;
            }

            // With no points, min would remain at MaxValue and max at MinValue, giving a negative
            // width; the count check prevents that.
            if (count == 0) { throw new ArgumentException("At least 1 point is needed.", nameof(boundaryPts)); }

            // A single point gives a zero-size rectangle at that point.
            return new Rectangle2D(min.X, min.Y, max.X - min.X, max.Y - min.Y);
        }

        /// <summary>
        /// Create a new <see cref="Rectangle2D"/> from one or more <see cref="Point3D"/>
        /// such that all given points are within the rectangle.
        /// Z coordinate is not considered.
        /// </summary>
        /// <param name="boundaryPts">One or more <see cref="Point3D"/> with X and Y.</param>
        /// <returns>New <see cref="Rectangle2D"/>.</returns>
        public static Rectangle2D CreateFromPointsXy(IEnumerable<Point3D> boundaryPts)
        {
            if (boundaryPts == null) { throw new ArgumentNullException(nameof(boundaryPts)); }

            // Same algorithm as CreateFromPoints; Z is ignored.
            var min   = new Point2D(double.MaxValue, double.MaxValue);
            var max   = new Point2D(double.MinValue, double.MinValue);
            var count = 0;
            foreach (var pt in boundaryPts)
            {
                if (min.X > pt.X) { min = new Point2D(pt.X, min.Y); }

                if (max.X < pt.X) { max = new Point2D(pt.X, max.Y); }

                if (min.Y > pt.Y) { min = new Point2D(min.X, pt.Y); }

                if (max.Y < pt.Y) { max = new Point2D(max.X, pt.Y); }

                count++;
            }

            if (count == 0) { throw new ArgumentException("At least 1 point is needed.", nameof(boundaryPts)); }

            return new Rectangle2D(min.X, min.Y, max.X - min.X, max.Y - min.Y);
        }

        /// <summary>The center point of <em>this</em> <see cref="Rectangle2D"/>.</summary>
        /// <returns>The center point.</returns>
        public Point2D GetCenterPoint()
        {
            return new Point2D(X + 0.5 * Width, Y + 0.5 * Height);
        }

        /// <summary>The extent of this <see cref="Rectangle2D"/>.</summary>
        /// <returns>The extent (with <see cref="Width"/>/2 and <see cref="Height"/>/2.</returns>
        public Vector2D GetExtentVector()
        {
            return new Vector2D(0.5 * Width, 0.5 * Height);
        }

        /// <summary>Returns a new <see cref="Rectangle2D"/> that is grown by <paramref name="eachSideAddition"/> on each side.</summary>
        /// <param name="eachSideAddition">The growth on each side.</param>
        /// <returns>New <see cref="Rectangle2D"/>.</returns>
        public Rectangle2D GetGrownBy(double eachSideAddition)
        {
            // A negative growth shrinks the rectangle, and the constructor throws if the width or
            // height would drop below zero.
            return new Rectangle2D(X - eachSideAddition, Y - eachSideAddition, Width + 2 * eachSideAddition, Height + 2 * eachSideAddition);
        }

        /// <summary>
        /// Returns a new <see cref="Rectangle2D"/> that is grown by <paramref name="xAdditionSingleSide"/>
        /// and <paramref name="yAdditionSingleSide"/>, respectively.
        /// </summary>
        /// <param name="xAdditionSingleSide">The growth on each single side in X direction.</param>
        /// <param name="yAdditionSingleSide">The growth on each single side in Y direction.</param>
        /// <returns>New <see cref="Rectangle2D"/>.</returns>
        public Rectangle2D GetGrownBy(double xAdditionSingleSide, double yAdditionSingleSide)
        {
            return new Rectangle2D(
                X - xAdditionSingleSide,
                Y - yAdditionSingleSide,
                Width + 2 * xAdditionSingleSide,
                Height + 2 * yAdditionSingleSide);
        }

        /// <summary>
        /// Returns the outer rectangle of this rectangle, ie. the actually needed storage size for image acccess.
        /// </summary>
        /// <returns>New <see cref="Rectangle2I"/>.</returns>
        public Rectangle2I ToRectangle2I()
        {
            // do not assume this spans a positive range in both dimensions, or
            //  that coordinates are indeed positive
            var xWidth  = MathUtilities.FastFloor(X);
            // Floor of the minimum and ceiling of the maximum, so the integer rectangle covers the
            // whole float area.
            var yheight = MathUtilities.FastFloor(Y);
            var xp      = MathUtilities.FastCeil(XMax);
            var yp      = MathUtilities.FastCeil(YMax);

            // The +1 converts the inclusive integer max into a pixel count. Example: X 1.2 to XMax
            // 3.7 gives 1 to 4, so the width is 4.
            return new Rectangle2I(xWidth, yheight, xp - xWidth + 1, yp - yheight + 1);
        }

        /// <summary>Computes the counter-clockwise points of this rectangle.</summary>
        /// <returns>New array with <see cref="Point2D"/>.</returns>
        public Point2D[] ToCcwPoints()
        {
            return new[]
                   {
                       new Point2D(X, Y),
                       new Point2D(XMax, Y),
                       new Point2D(XMax, YMax),
                       new Point2D(X, YMax)
                   };
        }

        /// <summary>
        /// Returns a list of 0, 1 or 2 intersection points between this
        /// rectangle and an <see cref="ImplicitLine2D"/>.
        /// </summary>
        /// <param name="line">The <see cref="ImplicitLine2D"/>.</param>
        /// <returns>List of 0, 1, or 2 <see cref="Point2D"/>.</returns>
        public List<Point2D> GetLineIntersections(ImplicitLine2D line)
        {
            Line2D lineSegment;
            // Parametrizes along the axis where the line changes more, so the segment endpoints
            // stay finite.
            if (line.IsMoreHorizontal)
            {
                // y = -a/b*x - c/b
                var xStart = X - 10;
                var xEnd   = XMax + 10;
                lineSegment = new Line2D(
                    line.GetPointForHorizontalLine(xStart),
                    line.GetPointForHorizontalLine(xEnd));
            }
            else
            {
                var yStart = Y - 10;
                var yEnd   = YMax + 10;
                lineSegment = new Line2D(
                    line.GetPointForVerticalLine(yStart),
                    line.GetPointForVerticalLine(yEnd));
            }

            var leftLineSegment   = new Line2D(TopLeft, BottomLeft);
            var rightLineSegment  = new Line2D(TopRight, BottomRight);
            var topLineSegment    = new Line2D(TopLeft, TopRight);
            var bottomLineSegment = new Line2D(BottomLeft, BottomRight);

            // The tolerance is passed to each edge test. A line through a corner can hit two edges
            // there, so the same point may appear twice.
            const double epsilon = 1E-6;
            return new Point2D?[]
                   {
                       leftLineSegment.GetSegmentIntersection(lineSegment, epsilon),
                       rightLineSegment.GetSegmentIntersection(lineSegment, epsilon),
                       topLineSegment.GetSegmentIntersection(lineSegment, epsilon),
                       bottomLineSegment.GetSegmentIntersection(lineSegment, epsilon)
                   }
                .Where(pt => pt.HasValue).Select(pt => pt.Value)
                .ToList();
        }

        /// <summary>
        /// Returns whether the given point <paramref name="point"/> is inside the rectangle or on its boundary.
        /// </summary>
        /// <param name="point">The <see cref="Point2D"/> to check.</param>
        /// <returns>True if <paramref name="point"/> is inside the rectangle, inclusive its boundary.</returns>
        public bool ContainsInclusive(Point2D point)
        {
            // Both borders count as inside, matching XMax = X + Width with no -1 as in the integer
            // version.
            return (point.X >= X) && (point.X <= (XMax)) && (point.Y >= Y) && (point.Y <= (YMax));
        }

        /// <summary>Computes the union</summary>
        /// <param name="a">One <see cref="Rectangle2D"/> object.</param>
        /// <param name="b">The other <see cref="Rectangle2D"/> object.</param>
        /// <returns>New <see cref="Rectangle2D"/>.</returns>
        public static Rectangle2D Union(in Rectangle2D a, in Rectangle2D b)
        {
            // Gives the bounding box of both rectangles, including any gap between them; Empty at
            // the origin counts as a real rectangle here.
            var xMin   = Math.Min(a.X, b.X);
            var xMax   = Math.Max(a.X + a.Width, b.X + b.Width);
            var yMin   = Math.Min(a.Y, b.Y);
            var yMax   = Math.Max(a.Y + a.Height, b.Y + b.Height);
            var width  = xMax - xMin;
            var height = yMax - yMin;
            return new Rectangle2D(xMin, yMin, width, height);
        }

        /// <summary>Computes the union</summary>
        /// <param name="other">The other <see cref="Rectangle2D"/> object.</param>
        /// <returns>New <see cref="Rectangle2D"/>.</returns>
        public Rectangle2D Union(in Rectangle2D other)
        {
            return Union(in this, in other);
        }

        /// <summary>
        /// Returns a new <see cref="Rectangle2D"/> that represents the intersection between this object and <paramref name="otherRect"/>.
        /// </summary>
        /// <param name="rect">The one <see cref="Rectangle2D"/> object.</param>
        /// <param name="otherRect">The other <see cref="Rectangle2D"/> object.</param>
        /// <returns>
        /// New <see cref="Rectangle2D"/>. If there is no intersection, <see cref="Empty"/> is returned.
        /// </returns>
        public static Rectangle2D IntersectWith(in Rectangle2D rect, in Rectangle2D otherRect)
        {
            // The overlap is the larger of the minimums and the smaller of the maximums on each
            // axis.
            var newMinX = Math.Max(rect.X,    otherRect.X);
            var newMaxX = Math.Min(rect.XMax, otherRect.XMax);
            var newMinY = Math.Max(rect.Y,    otherRect.Y);
            var newMaxY = Math.Min(rect.YMax, otherRect.YMax);

            var newWidth  = newMaxX - newMinX;
            var newHeight = newMaxY - newMinY;

            // Touching rectangles (zero width or height) return Empty rather than a degenerate
            // rectangle.
            if (newWidth > 0.0 && newHeight > 0.0) { return new Rectangle2D(newMinX, newMinY, newWidth, newHeight); }

            return Empty;
        }

        /// <summary>
        /// Returns a new <see cref="Rectangle2D"/> that represents the intersection between this object and <paramref name="otherRect"/>.
        /// </summary>
        /// <param name="otherRect">The other <see cref="Rectangle2D"/> object.</param>
        /// <returns>
        /// New <see cref="Rectangle2D"/>. If there is no intersection, <see cref="Empty"/> is returned.
        /// </returns>
        public Rectangle2D IntersectWith(in Rectangle2D otherRect)
        {
            return IntersectWith(in this, in otherRect);
        }

        /// <summary>
        /// Returns a tuple, where the first entry is the minimum squared distance, and second entry is the maximum squared distance between
        /// <paramref name="a"/> and <paramref name="b"/>.
        /// </summary>
        /// <param name="a">One <see cref="Rectangle2D"/> object.</param>
        /// <param name="b">The other <see cref="Rectangle2D"/> object.</param>
        /// <returns>Tuple with minimum and maximum squared distance.</returns>
        public static (double min, double max) GetMinMaxSquaredDistance(in Rectangle2D a, in Rectangle2D b)
        {
            var centerA = a.GetCenterPoint();
            var centerB = b.GetCenterPoint();
            var extentA = a.GetExtentVector();
            var extentB = b.GetExtentVector();

            // Uses centers and half extents so that the gap per axis is |center difference| minus
            // the summed half sizes.
            var diff         = centerA - centerB;
            var extentSum    = (Vector2D)extentA + extentB;
            var diffXAbs     = Math.Abs(diff.X);
            var diffYAbs     = Math.Abs(diff.Y);
            // The gap on each axis is clamped to zero when the rectangles overlap on that axis, so
            // overlapping rectangles have a minimum of 0.
            var diffEchtPosX = Math.Max(0, diffXAbs - extentSum.X);
            var diffEchtPosY = Math.Max(0, diffYAbs - extentSum.Y);
            // The farthest corner pair is separated by the center difference plus both half
            // extents per axis.
            var diffUndEchtPosX = diffXAbs + extentSum.X;
            var diffUndEchtPosY = diffYAbs + extentSum.Y;

            // Example: unit squares centered 3 apart on X give min (3-1)^2 = 4 and max (3+1)^2 +
            // 1^2 = 17.
            var minSqrDistance = diffEchtPosX * diffEchtPosX + diffEchtPosY * diffEchtPosY;
            var maxSqrDistance = diffUndEchtPosX * diffUndEchtPosX + diffUndEchtPosY * diffUndEchtPosY;

            return (minSqrDistance, maxSqrDistance);
        }

        /// <summary>
        /// Returns a tuple, where the first entry is the minimum squared distance, and second entry is the maximum squared distance between
        /// this object and <paramref name="other"/>.
        /// </summary>
        /// <param name="other">The other <see cref="Rectangle2D"/> object.</param>
        /// <returns>Tuple with minimum and maximum squared distance.</returns>
        public (double min, double max) GetMinMaxSquaredDistance(in Rectangle2D other)
        {
            return GetMinMaxSquaredDistance(in this, in other);
        }

        /// <inheritdoc />
        public bool AlmostEqual(Rectangle2D other, double epsilon = 1E-6)
        {
            // Compares each field separately with the same tolerance, not by a distance as Point3D
            // does.
            return Math.Abs(X - other.X) <= epsilon && Math.Abs(Y - other.Y) <= epsilon &&
                   Math.Abs(Width - other.Width) <= epsilon && Math.Abs(Height - other.Height) <= epsilon;
        }

        /// <summary>Returns the string representation of this object.</summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            return $"[{X:0.###}, {Y:0.###}; {Width:0.###}, {Height:0.###}]";
        }
    }
}
