using System;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.DataTypes;

/// <summary>
///     Набор методов расширения для работы с типом значения, которое отображается на сегменте.
/// </summary>
/// <remarks>
///     Классом задано соглашение, что префикс 1/N означает, что 1 измеряется в единице длин,
///     а N отображаемая единица длин.
/// </remarks>
public static class ColoredSegmentValueTypeExtensions
{
    /// <summary>
    ///     Возвращает единицу измерения для типа значения, которое отображается сегментом.
    /// </summary>
    /// <param name="valueType">Тип значения, которое отображается сегментом.</param>
    /// <param name="lengthUnitName">Обозначение единицы измерения длины.</param>
    /// <returns>Обозначение единицы измерения длины.</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    ///     <paramref name="valueType" /> имеет неопределенное значение.
    /// </exception>
    public static string GetUnit(this ColoredSegmentValueTypeDto valueType, string lengthUnitName)
    {
        // The returned string is built from the given unit name, e.g. curvature with "mm" gives
        // "1/mm" and radius gives "mm". Segment-free values have no unit and nonuniformity is in
        // percent.
        return valueType switch
        {
            ColoredSegmentValueTypeDto.NonSegments => string.Empty,
            ColoredSegmentValueTypeDto.Nonuniformity => "%",
            ColoredSegmentValueTypeDto.Delta => lengthUnitName,
            ColoredSegmentValueTypeDto.DeltaAbsolute => lengthUnitName,
            ColoredSegmentValueTypeDto.Curvature => $"1/{lengthUnitName}",
            ColoredSegmentValueTypeDto.CurvatureAbsolute => $"1/{lengthUnitName}",
            ColoredSegmentValueTypeDto.CurvatureAverage => $"1/{lengthUnitName}",
            ColoredSegmentValueTypeDto.Radius => lengthUnitName,
            ColoredSegmentValueTypeDto.RadiusAbsolute => lengthUnitName,
            ColoredSegmentValueTypeDto.RadiusFromPoint => lengthUnitName,
            ColoredSegmentValueTypeDto.RadiusFromPointAbsolute => lengthUnitName,
            ColoredSegmentValueTypeDto.RadiusFromConstant => lengthUnitName,
            ColoredSegmentValueTypeDto.RadiusFromConstantAbsolute => lengthUnitName,
            _ => throw new ArgumentOutOfRangeException(nameof(valueType), valueType, null),
        };
    }

    /// <summary>
    ///     Определяет, относится ли тип значения, к кривизне.
    /// </summary>
    /// <param name="valueType">Проверяемый тип значения, которое отображается сегментом.</param>
    /// <returns>Признак, относится ли тип значения, к кривизне.</returns>
    public static bool IsCurvature(this ColoredSegmentValueTypeDto valueType)
    {
        // Exactly the three values whose unit is the inverse length.
        return valueType == ColoredSegmentValueTypeDto.Curvature ||
               valueType == ColoredSegmentValueTypeDto.CurvatureAbsolute ||
               valueType == ColoredSegmentValueTypeDto.CurvatureAverage;
    }

    /// <summary>
    ///     Определяет, относится ли тип значения, к радиусу (абсолютному и знаковому).
    /// </summary>
    /// <param name="valueType">Проверяемый тип значения, которое отображается сегментом.</param>
    /// <returns>Признак, что тип значения относится к радиусу.</returns>
    public static bool IsRadius(this ColoredSegmentValueTypeDto valueType)
    {
        // Every radius variant, signed and absolute; all of them use the plain length unit.
        return valueType == ColoredSegmentValueTypeDto.Radius ||
               valueType == ColoredSegmentValueTypeDto.RadiusAbsolute ||
               valueType == ColoredSegmentValueTypeDto.RadiusFromPoint ||
               valueType == ColoredSegmentValueTypeDto.RadiusFromPointAbsolute ||
               valueType == ColoredSegmentValueTypeDto.RadiusFromConstant ||
               valueType == ColoredSegmentValueTypeDto.RadiusFromConstantAbsolute;
    }

    /// <summary>
    ///     Определяет, относится ли тип значения, к абсолютному радиусу.
    /// </summary>
    /// <param name="valueType">Проверяемый тип значения, которое отображается сегментом.</param>
    /// <returns>Признак, что тип значения относится к абсолютному радиусу.</returns>
    public static bool IsAbsoluteRadius(this ColoredSegmentValueTypeDto valueType)
    {
        // A subset of IsRadius: only the three absolute variants.
        return valueType == ColoredSegmentValueTypeDto.RadiusFromPointAbsolute ||
               valueType == ColoredSegmentValueTypeDto.RadiusFromConstantAbsolute ||
               valueType == ColoredSegmentValueTypeDto.RadiusAbsolute;
    }
}
