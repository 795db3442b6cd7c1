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
        // "1/mm" and radius gives "mm". None has no unit and strain is in percent.
        return valueType switch
        {
            ColoredSegmentValueTypeDto.None => string.Empty,
            ColoredSegmentValueTypeDto.Strain => "%",
            ColoredSegmentValueTypeDto.Displacement => lengthUnitName,
            ColoredSegmentValueTypeDto.Deflection => lengthUnitName,
            ColoredSegmentValueTypeDto.CurvatureXy => $"1/{lengthUnitName}",
            ColoredSegmentValueTypeDto.CurvatureXz => $"1/{lengthUnitName}",
            ColoredSegmentValueTypeDto.CurvatureYz => $"1/{lengthUnitName}",
            ColoredSegmentValueTypeDto.RadiusXy => lengthUnitName,
            ColoredSegmentValueTypeDto.AbsoluteRadiusXy => lengthUnitName,
            ColoredSegmentValueTypeDto.RadiusXz => lengthUnitName,
            ColoredSegmentValueTypeDto.AbsoluteRadiusXz => lengthUnitName,
            ColoredSegmentValueTypeDto.RadiusYz => lengthUnitName,
            ColoredSegmentValueTypeDto.AbsoluteRadiusYz => lengthUnitName,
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
        return valueType == ColoredSegmentValueTypeDto.CurvatureXy ||
               valueType == ColoredSegmentValueTypeDto.CurvatureXz ||
               valueType == ColoredSegmentValueTypeDto.CurvatureYz;
    }

    /// <summary>
    ///     Определяет, относится ли тип значения, к радиусу (абсолютному и знаковому).
    /// </summary>
    /// <param name="valueType">Проверяемый тип значения, которое отображается сегментом.</param>
    /// <returns>Признак, что тип значения относится к радиусу.</returns>
    public static bool IsRadius(this ColoredSegmentValueTypeDto valueType)
    {
        // Every radius variant, signed and absolute; all of them use the plain length unit.
        return valueType == ColoredSegmentValueTypeDto.RadiusXy ||
               valueType == ColoredSegmentValueTypeDto.AbsoluteRadiusXy ||
               valueType == ColoredSegmentValueTypeDto.RadiusXz ||
               valueType == ColoredSegmentValueTypeDto.AbsoluteRadiusXz ||
               valueType == ColoredSegmentValueTypeDto.RadiusYz ||
               valueType == ColoredSegmentValueTypeDto.AbsoluteRadiusYz;
    }

    /// <summary>
    ///     Определяет, относится ли тип значения, к абсолютному радиусу.
    /// </summary>
    /// <param name="valueType">Проверяемый тип значения, которое отображается сегментом.</param>
    /// <returns>Признак, что тип значения относится к абсолютному радиусу.</returns>
    public static bool IsAbsoluteRadius(this ColoredSegmentValueTypeDto valueType)
    {
        // A subset of IsRadius: only the three absolute variants.
        return valueType == ColoredSegmentValueTypeDto.AbsoluteRadiusXz ||
               valueType == ColoredSegmentValueTypeDto.AbsoluteRadiusYz ||
               valueType == ColoredSegmentValueTypeDto.AbsoluteRadiusXy;
    }
}
