/*
 * Pairs an enum value with the text its GetDescription extension returns, read once at
 * construction so reading DisplayName later does no lookup.
 */
using System;
using Utils.Common.Extensions;

namespace MideNia.Settings.ViewModels.DeviceConfigurations;

public readonly struct AnalogRange<TRange>
    where TRange : struct, Enum
{
    public AnalogRange(TRange range)
    {
        DisplayName = range.GetDescription();
        Range = range;
    }

    public string DisplayName { get; }

    public TRange Range { get; }
}
