/*
 * Defines a pixel-oriented integer rectangle whose bounds are inclusive: XMax is X + Width - 1, so
 * Width counts pixels rather than the span between coordinates. The constructor rejects negative
 * sizes and int.MaxValue, and every derived rectangle (grown, shifted, resized, intersected,
 * clamped to an image size) is built through it. When there is no overlap, intersection returns
 * the all-zero Empty value instead of null. Three conversions to Rectangle2D treat pixels as
 * centers, outer pixel edges, or half a pixel inward. Equality and hashing compare all four
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry
{
    /// <summary>
    /// Integer rectangle. Assumes a left-handed coordinate system where the bounds are inclusive.
    /// Therefore, <c>Width</c> and <c>Height</c> are one larger than the maximum coordinates of the rectangle.
    /// Image processing often uses centerpoints of pixels instead of the top-left corner as reference points.
    /// Thus, 1x1 image region (pixel) is the rectangle [(0,0),(0,0)] e.g. X=0, Y=0, Width=1, Height=1.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Rectangle2I", Namespace = "")]
    public readonly struct Rectangle2I : IEquatable<Rectangle2I>
    {
        /// <summary>
        /// Default value with every field zero, so IsEmpty is true. Zero-size rectangles at other
        /// positions are also IsEmpty but do not equal Empty.
        /// </summary>
        public static readonly Rectangle2I Empty;

        [DataMember(Name = "X", IsRequired = true)]
        public readonly int X;

        [DataMember(Name = "Y", IsRequired = true)]
        public readonly int Y;

        [DataMember(Name = "Width", IsRequired = true)]
        public readonly int Width;

        [DataMember(Name = "Height", IsRequired = true)]
        public readonly int Height;

        /// <summary>
        /// Inclusive bound: Width 1 gives XMax == X, and Width 0 gives XMax == X - 1.
        /// </summary>
        public int XMax => X + Width - 1;

        public int YMax => Y + Height - 1;

        public Point2I TopLeft => new Point2I(X, Y);

        public Point2I TopRight => new Point2I(XMax, Y);

        public Point2I BottomLeft => new Point2I(X, YMax);

        public Point2I BottomRight => new Point2I(XMax, YMax);

        public Size2I Size => new Size2I(Width, Height);

        public int Area => Width * Height;

        public bool IsEmpty => Width == 0 || Height == 0;

        /// <summary>
        /// Width and height may not be negative or int.MaxValue; X and Y are unrestricted.
        /// </summary>
        public Rectangle2I(int x, int y, int width, int height)
        {
            if (width < 0 || width == int.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(width));

            if (height < 0 || height == int.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(height));

            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public Rectangle2I(Point2I topLeft, Size2I size)
            : this(topLeft.X, topLeft.Y, size.Width, size.Height)
        {
        }

        public Rectangle2I(int width, int height)
            : this(0, 0, width, height)
        {
        }

        public Rectangle2I(Size2I size)
            : this(size.Width, size.Height)
        {
        }

        /// <summary>
        /// Creates a rectangle based on its center point.
        /// </summary>
        /// <param name="centerPt">The center of the rectangle.</param>
        [Pure]
        public static Rectangle2I CreateFromCenterPoint(Point2I centerPt, Size2I size)
        {
            // Integer division puts an even-sized rectangle's center on the right/lower of its two
            // middle pixels. Example: center (5,5) and size 4x3 give X=3, Y=4, and GetCenterPoint
            // returns (5,5) again.
            return new Rectangle2I(
                centerPt.X - size.Width / 2,
                centerPt.Y - size.Height / 2,
                size.Width,
                size.Height);
        }

        [Pure]
        public Point2I GetCenterPoint()
        {
            // Truncating division: X=0 and Width 4 give 2, the second of the middle pixels 1 and
            // 2.
            return new Point2I(X + Width / 2, Y + Height / 2);
        }

        [Pure]
        public static Rectangle2I CreateFromPoints(IEnumerable<Point2I> boundaryPts)
        {
            if (boundaryPts == null)
                throw new ArgumentNullException(nameof(boundaryPts));

            int minX = int.MaxValue;
            int maxX = int.MinValue;
            int minY = int.MaxValue;
            int maxY = int.MinValue;

            int ptCount = 0;

            foreach (Point2I pt in boundaryPts)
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
                throw new ArgumentException("At least 1 point is needed", nameof(boundaryPts));

            return new Rectangle2I(minX, minY, maxX - minX + 1, maxY - minY + 1);
        }

        [Pure]
        public Rectangle2D ToRectangle2D()
        {
            // Uses pixel centers as corners, so the continuous size is one less. A 1x1 rectangle
            // becomes zero-size, and Width 0 gives -1, which the Rectangle2D constructor rejects.
            return new Rectangle2D(X, Y, Width - 1, Height - 1);
        }

        [Pure]
        public Rectangle2D ToOuterRectangle2D()
        {
            // Moves out half a pixel to the outer pixel edges. Example: 1x1 at (0,0) becomes
            // (-0.5,-0.5,1,1).
            return new Rectangle2D(
                X - 0.5,
                Y - 0.5,
                Width,
                Height
            );
        }

        [Pure]
        public Rectangle2D ToInnerRectangle2D()
        {
            // Spans X + 0.5 to XMax - 0.5, half a pixel inward from the outermost pixel centers.
            // Width or Height below 2 gives a negative size and throws.
            return new Rectangle2D(
                X + 0.5,
                Y + 0.5,
                Width - 2,
                Height - 2
            );
        }

        [Pure]
        public Rectangle2I GetGrownBy(int eachSideAddition)
        {
            // Adds to both sides, so the size grows by twice the value; negative values shrink and
            // throw once the size goes below zero.
            return new Rectangle2I(
                X - eachSideAddition,
                Y - eachSideAddition,
                Width + 2 * eachSideAddition,
                Height + 2 * eachSideAddition
            );
        }

        [Pure]
        public Rectangle2I GetGrownBy(int xAdditionSingleSide, int yAdditionSingleSide)
        {
            return new Rectangle2I(
                X - xAdditionSingleSide,
                Y - yAdditionSingleSide,
                Width + 2 * xAdditionSingleSide,
                Height + 2 * yAdditionSingleSide
            );
        }

        /// <summary>
        /// Returns the points of the rectangle corners in <b>counter clock wise</b> order.
        /// Depending on the coordinate system (x to right, y upwards or downwards) this may span a clock wise path.
        /// </summary>
        [Pure]
        public Point2I[] ToCcwPoints()
        {
            return new[]
            {
                new Point2I(X, Y),
                new Point2I(XMax, Y),
                new Point2I(XMax, YMax),
                new Point2I(X, YMax)
            };
        }

        /// <summary>
        /// Checks if a given subrectangle lies fully within the bounds of this rectangle.
        /// </summary>
        [Pure]
        public bool FullyContains(Rectangle2I subRect)
        {
            // Compares inclusive bounds on both sides, so equal rectangles contain each other.
            return subRect.X >= X && subRect.XMax <= XMax && subRect.Y >= Y && subRect.YMax <= YMax;
        }

        [Pure]
        public bool Contains(Point2I point)
        {
            return point.X >= X && point.X <= XMax && point.Y >= Y && point.Y <= YMax;
        }

        [Pure]
        public bool Contains(Point2D pt, double delta = 0.5)
        {
            // Pixel centers sit on integer coordinates, so the default delta of 0.5 reaches the
            // outer pixel edges. Example: X=0 and Width 2 accept x from -0.5 to 1.5.
            return pt.X >= X - delta && pt.X <= XMax + delta &&
                   pt.Y >= Y - delta && pt.Y <= YMax + delta;
        }

        [Pure]
        public bool ContainsRelaxed(Point2D pt)
        {
            // 0.6 reaches 0.1 past the outer pixel edges.
            return Contains(pt, 0.6);
        }

        [Pure]
        public Rectangle2I GetCenterResized(Size2I newSize)
        {
            int deltaX = newSize.Width - Width;
            int deltaY = newSize.Height - Height;

            // An odd size change cannot be split evenly around the center, so it is rejected.
            // Example: 4x4 at (10,10) resized to 6x6 moves the corner to (9,9).
            if (deltaX % 2 != 0 || deltaY % 2 != 0)
                throw new ArgumentOutOfRangeException(nameof(newSize),
                    "Difference to original size must be divisible by 2.");

            return new Rectangle2I(new Point2I(TopLeft.X - deltaX / 2, TopLeft.Y - deltaY / 2), newSize);
        }

        [Pure]
        public Rectangle2I GetCenterResizedUnchecked(Size2I newSize)
        {
            // With no check, integer division truncates toward zero: a change of 3 moves the
            // corner by -1 and a change of -3 moves it by +1.
            int deltaX = newSize.Width - Width;
            int deltaY = newSize.Height - Height;

            return new Rectangle2I(new Point2I(TopLeft.X - deltaX / 2, TopLeft.Y - deltaY / 2), newSize);
        }

        [Pure]
        public static Rectangle2I IntersectWith(Rectangle2I rect, Rectangle2I otherRect)
        {
            int minX = Math.Max(rect.X, otherRect.X);
            int maxX = Math.Min(rect.XMax, otherRect.XMax);

            int minY = Math.Max(rect.Y, otherRect.Y);
            int maxY = Math.Min(rect.YMax, otherRect.YMax);

            // Inclusive bounds mean a shared column or row is a one-pixel overlap. Example:
            // (0,0,3,3) and (2,2,3,3) give (2,2,1,1).
            int width = maxX - minX + 1;
            int height = maxY - minY + 1;

            if (width > 0 && height > 0)
            {
                return new Rectangle2I(minX, minY, width, height);
            }

            return Rectangle2I.Empty;
        }

        [Pure]
        public Rectangle2I IntersectWith(Rectangle2I otherRect)
        {
            return Rectangle2I.IntersectWith(this, otherRect);
        }

        /// <summary>
        /// Shifts the rectangle so that its top left location is now at the given location combined with the previous location.
        /// </summary>
        [Pure]
        public Rectangle2I GetShifted(Point2I topLeftOffset)
        {
            // Adds the offset to TopLeft and keeps Size.
            return new Rectangle2I(TopLeft + topLeftOffset, Size);
        }

        /// <summary>
        /// Artificially adapts the rectangle to make sure it is not exceeding the given maximum size.
        /// The returned rectangle may be smaller if the maximum size is smaller than the current size.
        /// </summary>
        [Pure]
        public Rectangle2I GetAdjustedToSize(Size2I maxSize)
        {
            // Fits the rectangle into 0..maxSize-1 per axis, first by shifting it and then by
            // clipping what still does not fit. Example: X=5, Width 10 and maxSize.Width 8 give
            // diff 7, so x=0 and xMax=7, Width 8.
            int x = X;
            int y = Y;
            int xMax = XMax;
            int yMax = YMax;

            if (XMax + 1 > maxSize.Width)
            {
                var diff = XMax + 1 - maxSize.Width;

                x = Math.Max(0, X - diff);
                xMax = maxSize.Width - 1;
            }

            // Uses the original XMax: X=-3 with Width 4 moves to 0..3 and keeps its width, clipped
            // at maxSize.Width - 1.
            if (X < 0)
            {
                var diff = 0 - X;

                xMax = Math.Min(maxSize.Width - 1, XMax + diff);
                x = 0;
            }

            if (YMax + 1 > maxSize.Height)
            {
                var diff = YMax + 1 - maxSize.Height;

                y = Math.Max(0, Y - diff);
                yMax = maxSize.Height - 1;
            }

            if (Y < 0)
            {
                var diff = 0 - Y;

                yMax = Math.Min(maxSize.Height - 1, YMax + diff);
                y = 0;
            }

            return new Rectangle2I(x, y, xMax - x + 1, yMax - y + 1);
        }

        public static bool operator ==(Rectangle2I left, Rectangle2I right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Rectangle2I left, Rectangle2I right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Rectangle2I other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The multiply by 397 and XOR combine all four fields; unchecked lets the product
                // wrap instead of throwing.
                int hashCode = X;
                hashCode = (hashCode * 397) ^ Y;
                hashCode = (hashCode * 397) ^ Width;
                hashCode = (hashCode * 397) ^ Height;
                return hashCode;
            }
        }

        public bool Equals(Rectangle2I other)
        {
            // Compares all four fields, so two empty rectangles at different positions are not
            // equal.
            return X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
        }

        public override string ToString()
        {
            return $"[{X}, {Y}; {Width}x{Height}]";
        }
    }
}
