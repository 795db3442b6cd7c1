/*
 * Keeps one running Range2D per colored-segment value type and one per map value type, each
 * dictionary behind its own lock so the two kinds never block each other. ExtendValue merges a new
 * range into the stored one, and GetValueOrDefault reads it, giving null for a type never
 * extended.
 */
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Methods.Values;

/// <summary>
/// Thread safe min-max value provider for narrowing complex data types to a single value range.
/// </summary>
internal class UnifiedMinMaxValueProvider
{
    private readonly object _coloredLock = new();
    private readonly object _mapLock = new();

    private Dictionary<ColoredSegmentValueType, Range2D?> UnifiedMinMaxColoredSegmentValues { get; } = new();
    private Dictionary<MapValueType, Range2D?> UnifiedMinMaxMapValues { get; } = new();

    public Range2D? GetValueOrDefault(ColoredSegmentValueType valueType)
    {
        lock (_coloredLock)
        {
            return UnifiedMinMaxColoredSegmentValues.GetValueOrDefault(valueType);
        }
    }

    public void ExtendValue(ColoredSegmentValueType valueType, Range2D? value)
    {
        lock (_coloredLock)
        {
            // The nested GetValueOrDefault takes _coloredLock again on the same thread, which C#
            // lock allows. Reading and writing under one hold keeps concurrent extends from losing
            // each other's ranges.
            var current = GetValueOrDefault(valueType);

            // With nothing stored yet, the incoming value is stored as is, even null. Once a range
            // exists, a null value leaves it unchanged.
            if (!current.HasValue)
            {
                UnifiedMinMaxColoredSegmentValues[valueType] = value;
            }
            else if (value.HasValue)
            {
                UnifiedMinMaxColoredSegmentValues[valueType] = Range2D.GetExtended(current.Value, value.Value);
            }
        }
    }

    public Range2D? GetValueOrDefault(MapValueType valueType)
    {
        lock (_mapLock)
        {
            return UnifiedMinMaxMapValues.GetValueOrDefault(valueType);
        }
    }

    public void ExtendValue(MapValueType valueType, Range2D? value)
    {
        lock (_mapLock)
        {
            // Same reentrant read as in the colored-segment overload, here under _mapLock.
            var current = GetValueOrDefault(valueType);

            if (!current.HasValue)
            {
                UnifiedMinMaxMapValues[valueType] = value;
            }
            else if (value.HasValue)
            {
                UnifiedMinMaxMapValues[valueType] = Range2D.GetExtended(current.Value, value.Value);
            }
        }
    }
}
