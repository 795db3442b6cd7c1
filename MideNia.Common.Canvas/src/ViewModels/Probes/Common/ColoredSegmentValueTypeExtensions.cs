/*
 * Maps each colored-segment value type to the unit text shown with it, and sorts the types into
 * curvature and radius groups. GetUnit builds units from the length unit name the caller passes:
 * with "mm", Slope gives "%", Step and the radius types give "mm", the curvature types give
 * "1/mm", and None gives an empty string.
 */
using System;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.Canvas.ViewModels.Probes.Common;

public static class ColoredSegmentValueTypeExtensions
{
    public static string GetUnit(this ColoredSegmentValueTypeDto valueType, string lengthUnitName)
    {
        switch (valueType)
        {
            case ColoredSegmentValueTypeDto.None:
                return string.Empty;

            case ColoredSegmentValueTypeDto.Slope:
                return "%";

            case ColoredSegmentValueTypeDto.Step:
                return lengthUnitName;

            case ColoredSegmentValueTypeDto.LocalCurvature:
            case ColoredSegmentValueTypeDto.HorizontalCurvature:
            case ColoredSegmentValueTypeDto.VerticalCurvature:
                return $"1/{lengthUnitName}";

            case ColoredSegmentValueTypeDto.ForwardRadius:
            case ColoredSegmentValueTypeDto.InvertedFrontRadius:
            case ColoredSegmentValueTypeDto.InvertedRearRadius:
                return lengthUnitName;

            // Any value not listed here, including a number cast to the enum, throws
            // ArgumentOutOfRangeException instead of returning a unit.
            default:
                throw new ArgumentOutOfRangeException(nameof(valueType), valueType, null);
        }
    }

    /// <summary>
    /// Matches the same three types that GetUnit maps to an inverse length unit.
    /// </summary>
    public static bool IsCurvature(this ColoredSegmentValueTypeDto valueType)
    {
        return valueType is ColoredSegmentValueTypeDto.HorizontalCurvature or ColoredSegmentValueTypeDto.LocalCurvature or ColoredSegmentValueTypeDto.VerticalCurvature;
    }

    /// <summary>
    /// Matches the same three radius types that GetUnit maps to the plain length unit.
    /// </summary>
    public static bool IsRadius(this ColoredSegmentValueTypeDto valueType)
    {
        return valueType is ColoredSegmentValueTypeDto.ForwardRadius or ColoredSegmentValueTypeDto.InvertedFrontRadius or ColoredSegmentValueTypeDto.InvertedRearRadius;
    }
}
