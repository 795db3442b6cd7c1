using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry
{
    /// <summary>
    /// A class for storing the number of rows and columns of a matrix.
    /// The first value is the width and the second value is the height
    /// </summary>
    [Serializable]
    [DataContract(Name = "Size2I", Namespace = "")]
    public readonly struct Size2I : IEquatable<Size2I>
    {
        /// <summary>
        /// Default value 0x0.
        /// </summary>
        public static readonly Size2I Zero;

        [DataMember(Name = "Width", IsRequired = true)]
        public readonly int Width;

        [DataMember(Name = "Height", IsRequired = true)]
        public readonly int Height;

        [Obsolete("Use Area instead.")]
        public int Length => Area;

        /// <summary>
        /// Unchecked product; large sizes overflow silently.
        /// </summary>
        public int Area => Width * Height;

        /// <summary>
        /// Both dimensions must be odd; a size with one odd and one even side is neither odd nor
        /// even.
        /// </summary>
        public bool IsOdd => Width.IsOdd() && Height.IsOdd();

        public bool IsEven => Width.IsEven() && Height.IsEven();

        public Size2I(int width, int height)
        {
            if (width < 0)
                throw new ArgumentOutOfRangeException(nameof(width));

            if (height < 0)
                throw new ArgumentOutOfRangeException(nameof(height));

            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Checks if the position and size of a given <paramref name="rect"/> lie within the bounds of this image size.
        /// </summary>
        [Pure]
        public bool FullyContains(Rectangle2I rect)
        {
            // Treats the size as an image at the origin; an empty rect with X=Width still passes
            // because its XMax is X - 1.
            return rect.X >= 0 && rect.XMax < Width && rect.Y >= 0 && rect.YMax < Height;
        }

        [Pure]
        public bool IsAtLeastAsLargeAs(Size2I size)
        {
            return Width >= size.Width && Height >= size.Height;
        }

        [Pure]
        public bool Contains(Point2I pt)
        {
            return pt.X >= 0 && pt.X < Width &&
                   pt.Y >= 0 && pt.Y < Height;
        }

        [Pure]
        public bool Contains(Point2D pt, double delta = 0.5)
        {
            // Same half-pixel tolerance as Rectangle2I.Contains, with pixel centers at 0..Width-1.
            return pt.X >= -delta && pt.X <= Width - 1 + delta &&
                   pt.Y >= -delta && pt.Y <= Height - 1 + delta;
        }

        [Pure]
        public bool ContainsRelaxed(Point2D pt)
        {
            return Contains(pt, 0.6);
        }

        /// <summary>
        /// Returns the center of the current size (named like in image processing, not mathematics).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public Point2D GetCenter()
        {
            // Mathematically, we have to add the offset that is based on a cartesian system,
            // and are not operating in an image processing context.
            // As the widths start at zero the total width is always one larger than the maximum width.
            // Additionally, in averaging we have to add up that maximum pt.x, that is one bigger than Width - 1,
            // before dividing by two.
            return new Point2D((Width + 1) / 2.0 - 1, (Height + 1) / 2.0 - 1);
        }

        /// <summary>
        /// The constructor rejects a negative result, so a negative factor or offset that drives a
        /// side below zero throws instead of wrapping into a negative size.
        /// </summary>
        public static Size2I operator *(Size2I size, int factor)
        {
            return new Size2I(size.Width * factor, size.Height * factor);
        }

        public static Size2I operator +(Size2I size, int offset)
        {
            return new Size2I(size.Width + offset, size.Height + offset);
        }

        public static Size2I operator +(Size2I size, Point2I offset)
        {
            return new Size2I(size.Width + offset.X, size.Height + offset.Y);
        }

        public static Size2I operator -(Size2I size, int offset)
        {
            return new Size2I(size.Width - offset, size.Height - offset);
        }

        public static Size2I operator -(Size2I size, Point2I offset)
        {
            return new Size2I(size.Width - offset.X, size.Height - offset.Y);
        }

        public static Size2I operator +(Size2I size, Size2I sizeIncrease)
        {
            return new Size2I(size.Width + sizeIncrease.Width, size.Height + sizeIncrease.Height);
        }

        public static Size2I operator -(Size2I size, Size2I sizeDecrease)
        {
            return new Size2I(size.Width - sizeDecrease.Width, size.Height - sizeDecrease.Height);
        }

        public static bool operator ==(Size2I left, Size2I right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Size2I left, Size2I right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Size2I other && Equals(other);
        }

        public bool Equals(Size2I other)
        {
            return Width == other.Width && Height == other.Height;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Width * 397) ^ Height;
            }
        }

        public override string ToString()
        {
            return $"{Width}x{Height}";
        }
    }
}
