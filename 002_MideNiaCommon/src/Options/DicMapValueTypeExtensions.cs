using System;
using JetBrains.Annotations;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.Options
{
    public static class DicMapValueTypeExtensions
    {
        /// <summary> Gets a <see cref="string"/> containing the unit corresponding to the <paramref name="valueType"/>.
        ///           If the value type is a <see cref="DicMapValueTypeDto.Length"/>, then uses <paramref name="lengthUnitName"/>.
        /// </summary>
        public static string GetUnit(this DicMapValueTypeDto valueType, [NotNull] string lengthUnitName)
        {
            // Temperature and angle both return the degree sign; the length-based group uses the
            // caller's unit name, while the Greens, von Mises and similar strain measures are
            // shown in percent.
            switch (valueType)
            {
                case DicMapValueTypeDto.Temperature: return "°";
                case DicMapValueTypeDto.Angle: return "°";
                case DicMapValueTypeDto.Length:
                case DicMapValueTypeDto.ReprojectionError:
                case DicMapValueTypeDto.StrainRatio:
                case DicMapValueTypeDto.TrackedImageOffsetAverage:
                case DicMapValueTypeDto.TrackedImageOffsetCovariance:
                case DicMapValueTypeDto.TrackedImageOffsetMax:
                case DicMapValueTypeDto.Visibility:
                case DicMapValueTypeDto.Displacement:
                case DicMapValueTypeDto.Shade:
                case DicMapValueTypeDto.Overdeterminedness:
                case DicMapValueTypeDto.StrainPhysical:
                    return lengthUnitName;
                case DicMapValueTypeDto.StrainGreensCauchy:
                case DicMapValueTypeDto.VonMisesStrainGreensCauchy:
                case DicMapValueTypeDto.VonMisesStrainGreensLagrange:
                case DicMapValueTypeDto.VonMisesStrainInfinitesimal:
                case DicMapValueTypeDto.VonMisesStrainPhysical:
                    return "%";
                // Any enum member not listed throws, so a newly added value type must get a case
                // here before it is displayed.
                default:
                    throw new ArgumentOutOfRangeException(nameof(valueType), valueType, null);
            }
        }
    }
}
