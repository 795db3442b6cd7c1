using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace GalriNor.Types.Geometry.Lines;

/// <summary>
/// Represents a two dimensional line with integer coordinates.
/// </summary>
[Serializable]
[DataContract(Name = "Line2I", Namespace = "")]
public readonly struct Line2I : IEquatable<Line2I>
{
  /// <summary>
  /// Zero line.
  /// </summary>
  public static readonly Line2I Zero = default;

  /// <summary>
  /// The first point of the line.
  /// </summary>
  [DataMember(Name = "Pt0", IsRequired = true)]
  public readonly Point2I Pt0;

  /// <summary>
  /// The second point of the line.
  /// </summary>
  [DataMember(Name = "Pt1", IsRequired = true)]
  public readonly Point2I Pt1;

  /// <summary>
  /// Constructs the new instance.
  /// </summary>
  /// <param name="pt0">The first point of the line.</param>
  /// <param name="pt1">The second point of the line.</param>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Line2I(Point2I pt0, Point2I pt1)
  {
    Pt0 = pt0;
    Pt1 = pt1;
  }

  /// <summary>
  /// True, when the line is more horizontal than vertical.
  /// </summary>
  public bool IsMoreHorizontal
  {
    get
    {
      var diff = Pt1 - Pt0;

      // Lines that are exactly diagonal, with |dx| == |dy|, and zero-length lines count as not
      // more horizontal.
      return Math.Abs(diff.X) > Math.Abs(diff.Y);
    }
  }

  /// <summary>
  /// Translates this line by the given amounts.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static Line2I operator +(Line2I left, Point2I right)
  {
    return new Line2I(left.Pt0 + right, left.Pt1 + right);
  }

  /// <summary>
  /// Translates this line by the given amounts.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static Line2I operator -(Line2I left, Point2I right)
  {
    return new Line2I(left.Pt0 - right, left.Pt1 - right);
  }

  /// <summary>
  /// Equality comparison.
  /// </summary>
  public static bool operator ==(Line2I left, Line2I right)
  {
    return left.Equals(right);
  }

  /// <summary>
  /// Inequality comparison.
  /// </summary>
  public static bool operator !=(Line2I left, Line2I right)
  {
    return !left.Equals(right);
  }

  /// <inheritdoc cref="object.Equals(object?)"/>
  public override bool Equals(object? obj)
  {
    // Boxed values of any other type, and null, compare unequal.
    if (obj is Line2I)
    {
      var other = (Line2I)obj;

      return Equals(other);
    }

    return false;
  }

  /// <inheritdoc />
  public bool Equals(Line2I other)
  {
    return Pt0.Equals(other.Pt0) && Pt1.Equals(other.Pt1);
  }

  /// <inheritdoc cref="object.GetHashCode()"/>
  public override int GetHashCode()
  {
    // 397 is an odd multiplier, so swapping Pt0 and Pt1 usually changes the hash. A reversed line
    // is also not Equal to the original.
    return Pt0.GetHashCode()*397 ^ Pt1.GetHashCode();
  }

  ///<inheritdoc/>
  public override string ToString()
  {
    return $"({Pt0}) -> ({Pt1})";
  }
}
