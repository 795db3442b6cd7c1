using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    /// <summary>Integer pixel-based implementation of a 2D rectangle.</summary>
    [Serializable]
    [DataContract(Name = "Rectangle2I", Namespace = "")]
    public readonly struct Rectangle2I : IEquatable<Rectangle2I>
    {
        /// <summary>Empty <see cref="Rectangle2I"/> at zero.</summary>
        public static readonly Rectangle2I Empty = new Rectangle2I(0, 0, 0, 0);

        /// <summary>Min value of the X coordinate.</summary>
        [DataMember(Name = "X", IsRequired = true)]
        public readonly int X;

        /// <summary>Min value of the Y coordinate.</summary>
        [DataMember(Name = "Y", IsRequired = true)]
        public readonly int Y;

        /// <summary>Width of the rectangle in X direction.</summary>
        [DataMember(Name = "Width", IsRequired = true)]
        public readonly int Width;

        /// <summary>Height of the rectangle in Y direction.</summary>
        [DataMember(Name = "Height", IsRequired = true)]
        public readonly int Height;

        /// <summary>X value of the right side of the rectangle, ie. >= any returned X value.</summary>
        public int XMax => X + Width - 1;

        /// <summary>Y value of the bottom side of the rectangle, ie. >= any returned Y value.</summary>
        public int YMax => Y + Height - 1;

        /// <summary>
        /// Top left point of the rectangle, same as (<see cref="X"/>, <see cref="Y"/>).
        /// </summary>
        public Point2I TopLeft => new Point2I(X, Y);

        /// <summary>
        /// Top right point of the rectangle, same as (<see cref="XMax"/>, <see cref="Y"/>).
        /// </summary>
        public Point2I TopRight => new Point2I(XMax, Y);

        /// <summary>
        /// Bottom left point of the rectangle, same as (<see cref="X"/>, <see cref="YMax"/>).
        /// </summary>
        public Point2I BottomLeft => new Point2I(X, YMax);

        /// <summary>
        /// Bottom right point of the rectangle, same as (<see cref="XMax"/>, <see cref="YMax"/>).
        /// </summary>
        public Point2I BottomRight => new Point2I(XMax, YMax);

        /// <summary>
        /// The size of the rectangle as defined by <see cref="Width"/> and <see cref="Height"/>.
        /// </summary>
        public Size2I Size => new Size2I(Width, Height);

        /// <summary>
        /// The total area of the rectangle as defined by <see cref="Width"/> * <see cref="Height"/>.
        /// </summary>
        public int Area => Width * Height;

        /// <summary>
        /// True if the rectangle is empty, ie. zero coordinates or zero area. False otherwise.
        /// </summary>
        public bool IsEmpty => Width == 0 || Height == 0;

        /// <summary>Initializes a new instance of <see cref="Rectangle2I"/>.</summary>
        /// <param name="x">The X position of the top left corner.</param>
        /// <param name="y">The Y position of the top left corner.</param>
        /// <param name="width">The width of the rectangle.</param>
        /// <param name="height">The height of the rectangle.</param>
        public Rectangle2I(int x, int y, int width, int height)
        {
            // Negative sizes are rejected; zero is allowed and yields an empty rectangle.
            if (width < 0) { throw new ArgumentOutOfRangeException(nameof(width)); }

            if (height < 0) { throw new ArgumentOutOfRangeException(nameof(height)); }

            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>Initializes a new instance of <see cref="Rectangle2I"/>.</summary>
        /// <param name="topLeft">The top left corner.</param>
        /// <param name="size">The <see cref="Size2I"/>.</param>
        public Rectangle2I(Point2I topLeft, Size2I size) : this(topLeft.X, topLeft.Y, size.Width, size.Height) { }

        /// <summary>Initializes a new instance of <see cref="Rectangle2I"/>.</summary>
        /// <param name="width">The width of the rectangle.</param>
        /// <param name="height">The height of the rectangle.</param>
        public Rectangle2I(int width, int height) : this(0, 0, width, height) { }

        /// <summary>Initializes a new instance of <see cref="Rectangle2I"/>.</summary>
        /// <param name="size">The <see cref="Size2I"/>.</param>
        public Rectangle2I(Size2I size) : this(size.Width, size.Height) { }

        /// <summary>Create a rectangle (as defined by <paramref name="size"/>)  around <paramref name="centerPt"/>.</summary>
        /// <param name="centerPt">The center point.</param>
        /// <param name="size">The <see cref="Size2I"/>.</param>
        /// <returns>New <see cref="Rectangle2I"/>.</returns>
        [Pure]
        public static Rectangle2I CreateFromCenterPoint(Point2I centerPt, Size2I size)
        {
            // Integer division places an even size with the center in the lower-right half.
            // Example: center 5, width 4 gives X 3 covering 3..6.
            return new Rectangle2I(centerPt.X - size.Width / 2, centerPt.Y - size.Height / 2, size.Width, size.Height);
        }

        /// <summary>Returns the center point of the rectangle.</summary>
        /// <returns>New <see cref="Point2I"/>.</returns>
        [Pure]
        public Point2I GetCenterPoint()
        {
            // For even sizes this returns the pixel right of the middle. Example: X 0, width 4
            // gives 2.
            return new Point2I(X + Width / 2, Y + Height / 2);
        }

        /// <summary>
        /// Create a new <see cref="Rectangle2I"/> from one or more <see cref="Point2I"/>
        /// such that all given points are within the rectangle.
        /// </summary>
        /// <param name="boundaryPts">One or more <see cref="Point2I"/>.</param>
        /// <returns>New <see cref="Rectangle2I"/>.</returns>
        [Pure]
        public static Rectangle2I CreateFromPoints(IEnumerable<Point2I> boundaryPts)
        {
            if (boundaryPts == null) { throw new ArgumentNullException(nameof(boundaryPts)); }

            // Starting at the int extremes makes the first point set both bounds.
            var min   = new Point2I(int.MaxValue, int.MaxValue);
            var max   = new Point2I(int.MinValue, int.MinValue);
            var count = 0;
            foreach (var pt in boundaryPts)
            {
                if (min.X > pt.X) { min = new Point2I(pt.X, min.Y); }

                if (max.X < pt.X) { max = new Point2I(pt.X, max.Y); }

                if (min.Y > pt.Y) { min = new Point2I(min.X, pt.Y); }

                if (max.Y < pt.Y) { max = new Point2I(max.X, pt.Y); }

                count++;
            }

            // Without points the width computation would overflow, so empty input throws.
            if (count == 0) { throw new ArgumentException("At least 1 point is needed", nameof(boundaryPts)); }

            // The +1 makes the rectangle inclusive of the max pixel. A single point yields a 1x1
            // rectangle.
            return new Rectangle2I(min.X, min.Y, max.X - min.X + 1, max.Y - min.Y + 1);
        }

        /// <summary>Converts this integer <see cref="Rectangle2I"/> to a float <see cref="Rectangle2D"/>.</summary>
        /// <returns>New <see cref="Rectangle2D"/>.</returns>
        [Pure]
        public Rectangle2D ToRectangle2D()
        {
            // Maps pixel centers: the float width is the distance from the first to the last pixel
            // center. A width of 0 throws, since -1 is negative.
            return new Rectangle2D(X, Y, Width - 1, Height - 1);
        }

        /// <summary>
        /// Converts this integer <see cref="Rectangle2I"/> to a float <see cref="Rectangle2D"/> with outer bounds.
        /// The outer bounds are covering all XY coordinates of the pixels of this <see cref="Rectangle2I"/>.
        /// </summary>
        /// <returns>New <see cref="Rectangle2D"/>.</returns>
        [Pure]
        public Rectangle2D ToOuterRectangle2D()
        {
            // Extends half a pixel past the outer centers. Example: X 0 with width 4 covers -0.5
            // to 3.5.
            return new Rectangle2D(X - 0.5, Y - 0.5, Width, Height);
        }

        /// <summary>
        /// Converts this integer <see cref="Rectangle2I"/> to a float <see cref="Rectangle2D"/> with inner bounds.
        /// The inner bounds are the centers of the pixels of this <see cref="Rectangle2I"/>, adjusted by a pixel
        /// on each side, ie. inset.
        /// </summary>
        /// <returns>New <see cref="Rectangle2D"/>.</returns>
        [Pure]
        public Rectangle2D ToInnerRectangle2D()
        {
            // Throws for widths or heights below 2, because the inset size would be negative.
            return new Rectangle2D(X + 0.5, Y + 0.5, Width - 2, Height - 2);
        }

        /// <summary>Returns a new <see cref="Rectangle2I"/> that is grown by <paramref name="eachSideAddition"/> on each side.</summary>
        /// <param name="eachSideAddition">The growth on each side.</param>
        /// <returns>New <see cref="Rectangle2I"/>.</returns>
        [Pure]
        public Rectangle2I GetGrownBy(int eachSideAddition)
        {
            return new Rectangle2I(
                X - eachSideAddition,
                Y - eachSideAddition,
                Width + 2 * eachSideAddition,
                Height + 2 * eachSideAddition);
        }

        /// <summary>
        /// Returns a new <see cref="Rectangle2I"/> that is grown by <paramref name="xAdditionSingleSide"/>
        /// and <paramref name="yAdditionSingleSide"/>, respectively.
        /// </summary>
        /// <param name="xAdditionSingleSide">The growth on each single side in X direction.</param>
        /// <param name="yAdditionSingleSide">The growth on each single side in Y direction.</param>
        /// <returns>New <see cref="Rectangle2I"/>.</returns>
        [Pure]
        public Rectangle2I GetGrownBy(int xAdditionSingleSide, int yAdditionSingleSide)
        {
            return new Rectangle2I(
                X - xAdditionSingleSide,
                Y - yAdditionSingleSide,
                Width + 2 * xAdditionSingleSide,
                Height + 2 * yAdditionSingleSide);
        }

        /// <summary>Computes the counter-clockwise points of this rectangle.</summary>
        /// <returns>New array with <see cref="Point2I"/>.</returns>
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

        /// <summary>Returns whether the rectangle <paramref name="subRect"/> is fully contained within this rectangle.</summary>
        /// <param name="subRect">The other <see cref="Rectangle2I"/>.</param>
        /// <returns>True if <paramref name="subRect"/> is fully within this rectangle.</returns>
        [Pure]
        public bool FullyContains(Rectangle2I subRect)
        {
            // Uses the inclusive XMax/YMax, so equal rectangles contain each other.
            return (subRect.X >= X) && (subRect.XMax <= XMax) && (subRect.Y >= Y) && (subRect.YMax <= YMax);
        }

        /// <summary>Returns whether the given point <paramref name="point"/> is inside the rectangle.</summary>
        /// <param name="point">The <see cref="Point2I"/> to check.</param>
        /// <returns>True if <paramref name="point"/> is inside, false otherwise.</returns>
        [Pure]
        public bool Contains(Point2I point)
        {
            return (point.X >= X) && (point.X <= (XMax)) && (point.Y >= Y) && (point.Y <= (YMax));
        }

        /// <summary>
        /// Returns if <paramref name="pt"/> is within the bounds of this rectangle, inclusive the rectangle boundaries.
        /// </summary>
        /// <param name="pt">The point to check.</param>
        /// <param name="delta">
        /// A delta value to go beyond the rectangle, e.g. 0.5 for inclusive half a pixel.
        /// </param>
        /// <returns>True if point is inside the rectangle.</returns>
        [Pure]
        public bool Contains(Point2D pt, double delta = 0.5)
        {
            // The bounds are the pixel centers, widened by delta. Example: X 0, width 4, delta 0.5
            // accepts 0 - 0.5 to 3 + 0.5.
            return pt.X >= X - delta && pt.X <= XMax + delta && pt.Y >= Y - delta && pt.Y <= YMax + delta;
        }

        /// <summary>
        /// Returns if <paramref name="pt"/> is within the bounds of this rectangle, including 0.5 pixel.
        /// </summary>
        /// <param name="pt">The point to check.</param>
        /// <returns>True if point is inside the rectangle +- 0.5 pixel.</returns>
        [Pure]
        public bool ContainsRelaxed(Point2D pt)
        {
            // Uses 0.6, a bit more than half a pixel, so points exactly on the outer pixel edge
            // are accepted despite rounding.
            return Contains(pt, 0.6);
        }

        /// <summary>
        /// Returns a new <see cref="Rectangle2I"/> that has a new size such that the difference
        /// to the original size in each X and Y direction must be divisible by 2.
        /// Consequently, the new rectangle will have a new centered position, based on the new size.
        /// </summary>
        /// <param name="newSize">
        /// The new size. The difference to the original size in each X and Y direction must be divisible by 2.
        /// </param>
        /// <returns>New rectangle.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If the difference to the original size is not divisible by 2.</exception>
        [Pure]
        public Rectangle2I GetCenterResized(Size2I newSize)
        {
            var widthDiff  = newSize.Width - Width;
            var heightDiff = newSize.Height - Height;

            // An odd difference cannot be split evenly between the two sides, so the center would
            // shift.
            if (widthDiff % 2 != 0 || heightDiff % 2 != 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(newSize), "Difference to original size must be divisible by 2.");
            }

            // Example: width 4 to 8 gives a difference of 4, so X moves left by 2.
            return new Rectangle2I(new Point2I(TopLeft.X - widthDiff / 2, TopLeft.Y - heightDiff / 2), newSize);
        }

        /// <summary>
        /// Returns a new <see cref="Rectangle2I"/> that has a new size and will have a new centered position,
        /// based on the new size. No error checks are performed.
        /// </summary>
        /// <param name="newSize">The new size.</param>
        /// <returns>New rectangle.</returns>
        [Pure]
        public Rectangle2I GetCenterResizedUnchecked(Size2I newSize)
        {
            var widthDiff  = newSize.Width - Width;
            var heightDiff = newSize.Height - Height;

            // An odd difference is truncated toward zero by integer division, so growing by 3
            // moves the left edge by 1 and the right edge by 2.
            return new Rectangle2I(new Point2I(TopLeft.X - widthDiff / 2, TopLeft.Y - heightDiff / 2), newSize);
        }

        /// <summary>
        /// Returns a new <see cref="Rectangle2I"/> that represents the intersection between <paramref name="rect"/> and <paramref name="otherRect"/>.
        /// </summary>
        /// <param name="rect">The one <see cref="Rectangle2I"/> object.</param>
        /// <param name="otherRect">The other <see cref="Rectangle2I"/> object.</param>
        /// <returns>New <see cref="Rectangle2I"/>. If there is no intersection, <see cref="Empty"/> is returned.</returns>
        [Pure]
        public static Rectangle2I IntersectWith(in Rectangle2I rect, in Rectangle2I otherRect)
        {
            var newMinX = Math.Max(rect.X,    otherRect.X);
            var newMaxX = Math.Min(rect.XMax, otherRect.XMax);
            var newMinY = Math.Max(rect.Y,    otherRect.Y);
            var newMaxY = Math.Min(rect.YMax, otherRect.YMax);

            // The +1 is needed because XMax is inclusive. Example: 0..3 and 2..5 give 2..3, a
            // width of 2.
            var newWidth  = newMaxX - newMinX + 1;
            var newHeight = newMaxY - newMinY + 1;

            // Rectangles that do not share any pixel give a width or height of 0 or less and
            // return Empty.
            if (newWidth > 0 && newHeight > 0) { return new Rectangle2I(newMinX, newMinY, newWidth, newHeight); }

            return Empty;
        }

        /// <summary>
        /// Returns a new <see cref="Rectangle2I"/> that represents the intersection between this object and <paramref name="otherRect"/>.
        /// </summary>
        /// <param name="otherRect">The other <see cref="Rectangle2I"/> object.</param>
        /// <returns>New <see cref="Rectangle2I"/>. If there is no intersection, <see cref="Empty"/> is returned.</returns>
        [Pure]
        public Rectangle2I IntersectWith(in Rectangle2I otherRect)
        {
            return IntersectWith(in this, in otherRect);
        }

        /// <summary>Returns a new <see cref="Rectangle2I"/> that is shifted by the given amount, same size.</summary>
        /// <param name="topLeftOffset">Amount to offset the top left in X and Y dimension.</param>
        /// <returns>New <see cref="Rectangle2I"/>.</returns>
        [Pure]
        public Rectangle2I GetShifted(Point2I topLeftOffset)
        {
            return new Rectangle2I(TopLeft + topLeftOffset, Size);
        }

        /// <summary>
        /// Returns a new <see cref="Rectangle2I"/> that eventually shifts the region to fit into the assumed area of
        /// <c>[0, 0, <paramref name="maxSize"/>.Width, <paramref name="maxSize"/>.Height]</c>. Need not be a subset of the rectangle.
        /// Preserves size. If the given <see cref="Rectangle2I"/> is outside of the area, the returned rectangle's shape may be awkward.
        /// </summary>
        /// <param name="maxSize">The <see cref="Size2I"/> to adjust to, eg. <see cref="Image{T}.Size"/>.</param>
        /// <returns>Fixed shifted <see cref="Rectangle2I"/> to fit into area of size <paramref name="maxSize"/>.</returns>
        [Pure]
        public Rectangle2I GetAdjustedToSize(Size2I maxSize)
        {
            var newX1 = X;
            var newY1 = Y;
            var newX2 = XMax;
            var newY2 = YMax;

            // Overflow on the right is fixed by moving the rectangle left, clamped to 0, so the
            // size shrinks only when it is wider than maxSize.
            if (XMax + 1 > maxSize.Width)
            {
                var ptsOut = XMax + 1 - maxSize.Width;
                newX1 = Math.Max(0, X - ptsOut);
                newX2 = maxSize.Width - 1;
            }

            // This check runs after the right-side one; if the rectangle sticks out on both sides,
            // it is clipped to [0, Width-1].
            if (X < 0)
            {
                var ptsOut = 0 - X;
                newX2 = Math.Min(maxSize.Width - 1, XMax + ptsOut);
                newX1 = 0;
            }

            // The Y axis uses the same order of steps as X.
            if (YMax + 1 > maxSize.Height)
            {
                var ptsOut = YMax + 1 - maxSize.Height;
                newY1 = Math.Max(0, Y - ptsOut);
                newY2 = maxSize.Height - 1;
            }

            if (Y < 0)
            {
                var ptsOut = 0 - Y;
                newY2 = Math.Min(maxSize.Height - 1, YMax + ptsOut);
                newY1 = 0;
            }

            // Example: X -2 and width 5 in a width-10 area become X 0 and width 5.
            return new Rectangle2I(newX1, newY1, newX2 - newX1 + 1, newY2 - newY1 + 1);
        }

        #region Object overrides and Equals

        /// <summary>Is left <see cref="Rectangle2I"/> equal to right <see cref="Rectangle2I"/>?.</summary>
        /// <param name="left">The left rectangle.</param>
        /// <param name="right">The right rectangle.</param>
        /// <returns>True if equal, false otherwise.</returns>
        public static bool operator ==(Rectangle2I left, Rectangle2I right)
        {
            return left.Equals(right);
        }

        /// <summary>Is left <see cref="Rectangle2I"/> different than right <see cref="Rectangle2I"/>?.</summary>
        /// <param name="left">The left rectangle.</param>
        /// <param name="right">The right rectangle.</param>
        /// <returns>True if they are different, false if they are the same.</returns>
        public static bool operator !=(Rectangle2I left, Rectangle2I right)
        {
            return !(left == right);
        }

        /// <summary>Indicates whether this instance and a specified object are equal.</summary>
        /// <param name="obj">The object to compare with the current instance.</param>
        /// <returns>
        /// True if <paramref name="obj" /> and this instance are the same type and have
        /// equal values, otherwise false.
        /// </returns>
        public override bool Equals(object obj)
        {
            return obj is Rectangle2I && Equals((Rectangle2I)obj);
        }

        /// <summary>Returns the hash code for this instance.</summary>
        /// <returns>
        /// A 32-bit signed integer hash code.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Each field is combined with the multiplier 397; overflow wraps because of
                // unchecked.
                var hashCode = X;
                hashCode = (hashCode * 397) ^ Y;
                hashCode = (hashCode * 397) ^ Width;
                hashCode = (hashCode * 397) ^ Height;
                return hashCode;
            }
        }

        /// <inheritdoc />
        public bool Equals(Rectangle2I other)
        {
            // Exact integer equality; used by both == and Equals(object).
            return X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
        }

        /// <summary>Returns the string representation of this object.</summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            return $"[{X}, {Y}; {Width}x{Height}]";
        }

        #endregion
    }
}
