using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    /// <summary>Image size based on rectangle with width and height.</summary>
    [Serializable]
    [DataContract(Name = "Size2I", Namespace = "")]
    public readonly struct Size2I : IEquatable<Size2I>
    {
        /// <summary>Zero <see cref="Size2I"/>.</summary>
        public static readonly Size2I Zero = new Size2I();

        /// <summary>The width of image size.</summary>
        [DataMember(Name = "Width", IsRequired = true)]
        public readonly int Width;

        /// <summary>The height of image size.</summary>
        [DataMember(Name = "Height", IsRequired = true)]
        public readonly int Height;

        /// <summary>The total length of image (Width * Height).</summary>
        [Obsolete("Use Area instead.")]
        public int Length => Area;

        /// <summary>
        /// The total area of the size as defined by <see cref="Width"/> * <see cref="Height"/>.
        /// </summary>
        public int Area => Width * Height;

        /// <summary>Initialize a new instance of the <see cref="Size2I"/> struct.</summary>
        /// <param name="width">Width (in pixels).</param>
        /// <param name="height">Height (in pixels).</param>
        public Size2I(int width, int height)
        {
            // Negative values throw, so the size operators below throw when their result is
            // negative.
            if (width < 0) { throw new ArgumentOutOfRangeException(nameof(width)); }

            if (height < 0) { throw new ArgumentOutOfRangeException(nameof(height)); }

            Width = width;
            Height = height;
        }

        /// <summary>Check whether <paramref name="rect"/> is fully contained in this size area.</summary>
        /// <param name="rect">The <see cref="Rectangle2I"/>.</param>
        /// <returns>True if <paramref name="rect"/> is fully contained in this size area.</returns>
        [Pure]
        public bool FullyContains(Rectangle2I rect)
        {
            // The < comparison uses the inclusive XMax. Example: Width 10 accepts XMax up to 9.
            return rect.X >= 0 && rect.XMax < Width && rect.Y >= 0 && rect.YMax < Height;
        }

        /// <summary>
        /// Check whether this <see cref="Size2I"/> is at least as large as the given size <paramref name="size"/>.
        /// </summary>
        /// <param name="size">The <see cref="Size2I"/> to compare.</param>
        /// <returns>True if this size is at least as large as <paramref name="size"/> in W and H direction.</returns>
        [Pure]
        public bool IsAtLeastAsLargeAs(Size2I size)
        {
            return Width >= size.Width && Height >= size.Height;
        }

        /// <summary>Returns if <paramref name="pt"/> is within the bounds of this rectangle.</summary>
        /// <param name="pt">The point to check.</param>
        /// <returns>True if point is inside the rectangle.</returns>
        [Pure]
        public bool Contains(Point2I pt)
        {
            return pt.X >= 0 && pt.X < Width && pt.Y >= 0 && pt.Y < Height;
        }

        /// <summary>
        /// Returns if <paramref name="pt"/> is within the bounds of this rectangle, inside the pixel centers, incl. lower and upper bound.
        /// </summary>
        /// <param name="pt">The point to check.</param>
        /// <param name="delta">
        /// A delta value to go beyond the rectangle, e.g. 0.5 for inclusive half a pixel.
        /// </param>
        /// <returns>True if point is inside the rectangle.</returns>
        [Pure]
        public bool Contains(Point2D pt, double delta = 0.5)
        {
            // The valid range runs from the first to the last pixel center, widened by delta, as
            // in Rectangle2I.Contains.
            return pt.X >= -delta && pt.X <= this.Width - 1 + delta && pt.Y >= -delta && pt.Y <= this.Height - 1 + delta;
        }

        /// <summary>
        /// Returns if <paramref name="pt"/> is within the bounds of this rectangle, including 0.5 pixel.
        /// </summary>
        /// <param name="pt">The point to check.</param>
        /// <returns>True if point is inside the rectangle +- 0.5 pixel.</returns>
        [Pure]
        public bool ContainsRelaxed(Point2D pt)
        {
            // Uses 0.6, like Rectangle2I.ContainsRelaxed, to include points exactly on the
            // half-pixel edge.
            return Contains(pt, 0.6);
        }

        /// <summary>Returns the center of this <see cref="Size2I"/>.</summary>
        /// <returns>The center as <see cref="Point2D"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public Point2D GetCenter()
        {
            // Example: width 4 gives 1.5 and width 5 gives 2, the middle between pixel centers 0
            // and Width-1.
            return new Point2D((this.Width + 1) / 2.0 - 1.0, (this.Height + 1) / 2.0 - 1.0);
        }

        /// <summary>Multiplies a <see cref="Size2I"/> object by an integer.</summary>
        /// <param name="size">A <see cref="Size2I"/> to multiply.</param>
        /// <param name="factor">The integer factor to multiply by.</param>
        /// <returns>New <see cref="Size2I"/>.</returns>
        public static Size2I operator *(Size2I size, int factor)
        {
            // A negative factor throws in the constructor, and int overflow is not checked.
            return new Size2I(size.Width * factor, size.Height * factor);
        }

        /// <summary>Adds an integer offset to the width and height of a <see cref="Size2I"/> object.</summary>
        /// <param name="size">The <see cref="Size2I"/> to offset.</param>
        /// <param name="offset">The integer amount to add.</param>
        /// <returns>New <see cref="Size2I"/>.</returns>
        public static Size2I operator +(Size2I size, int offset)
        {
            return new Size2I(size.Width + offset, size.Height + offset);
        }

        /// <summary>Adds a <see cref="Point2I"/> offset to the width and height of a <see cref="Size2I"/> object.</summary>
        /// <param name="size">The <see cref="Size2I"/> to offset.</param>
        /// <param name="offset">The <see cref="Point2I"/> offset to add.</param>
        /// <returns>New <see cref="Size2I"/>.</returns>
        public static Size2I operator +(Size2I size, Point2I offset)
        {
            return new Size2I(size.Width + offset.X, size.Height + offset.Y);
        }

        /// <summary>Subtracts an integer offset off each dimension of a <see cref="Size2I"/> object.</summary>
        /// <param name="size">The <see cref="Size2I"/> to offset.</param>
        /// <param name="offset">The integer amount to subtract.</param>
        /// <returns>New <see cref="Size2I"/>.</returns>
        public static Size2I operator -(Size2I size, int offset)
        {
            return new Size2I(size.Width - offset, size.Height - offset);
        }

        /// <summary>Subtracts a <see cref="Point2I"/> offset off each dimension of a <see cref="Size2I"/> object.</summary>
        /// <param name="size">The <see cref="Size2I"/> to offset.</param>
        /// <param name="offset">The <see cref="Point2I"/> to subtract.</param>
        /// <returns>New <see cref="Size2I"/>.</returns>
        public static Size2I operator -(Size2I size, Point2I offset)
        {
            return new Size2I(size.Width - offset.X, size.Height - offset.Y);
        }

        /// <summary>Adds two <see cref="Size2I"/> objects.</summary>
        /// <param name="size">The <see cref="Size2I"/> to increase.</param>
        /// <param name="sizeIncrease">The <see cref="Size2I"/> to add to width and height.</param>
        /// <returns>New <see cref="Size2I"/>.</returns>
        public static Size2I operator +(Size2I size, Size2I sizeIncrease)
        {
            return new Size2I(size.Width + sizeIncrease.Width, size.Height + sizeIncrease.Height);
        }

        /// <summary>Subtracts one <see cref="Size2I"/> from another.</summary>
        /// <param name="size">The <see cref="Size2I"/> to decrease.</param>
        /// <param name="sizeDecrease">The <see cref="Size2I"/> to subtract from width and height.</param>
        /// <returns>New <see cref="Size2I"/>.</returns>
        public static Size2I operator -(Size2I size, Size2I sizeDecrease)
        {
            return new Size2I(size.Width - sizeDecrease.Width, size.Height - sizeDecrease.Height);
        }

        /// <summary>Is left <see cref="Size2I"/> equal to right <see cref="Size2I"/>?.</summary>
        /// <param name="left">The left size.</param>
        /// <param name="right">The right size.</param>
        /// <returns>True if equal, false otherwise.</returns>
        public static bool operator ==(Size2I left, Size2I right)
        {
            return left.Equals(right);
        }

        /// <summary>Is left <see cref="Size2I"/> different than right <see cref="Size2I"/>?.</summary>
        /// <param name="left">The left size.</param>
        /// <param name="right">The right size.</param>
        /// <returns>True if they are different, false if they are the same.</returns>
        public static bool operator !=(Size2I left, Size2I right)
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
            return obj is Size2I && Equals((Size2I)obj);
        }

        /// <inheritdoc />
        public bool Equals(Size2I other)
        {
            return Width == other.Width && Height == other.Height;
        }

        /// <summary>Returns the hash code for this instance.</summary>
        /// <returns>
        /// A 32-bit signed integer hash code.
        /// </returns>
        public override int GetHashCode()
        {
            // Overflow in the multiplication wraps because of unchecked.
            unchecked { return (Width * 397) ^ Height; }
        }

        /// <summary>Creates a string representation of this object based on the current culture.</summary>
        /// <returns>
        /// A string with format, eg. "640x480" for width=640 and height=480.
        /// </returns>
        public override string ToString()
        {
            return $"{Width}x{Height}";
        }
    }
}
