using System;
using JetBrains.Annotations;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.Options
{
    public static class DicMapValueTypeExtensions
    {
        /// <summary> Gets a <see cref="string"/> containing the unit corresponding to the <paramref name="valueType"/>.
        ///           If the value type is a length-based value, then uses <paramref name="lengthUnitName"/>.
        /// </summary>
        public static string GetUnit(this DicMapValueTypeDto valueType, [NotNull] string lengthUnitName)
        {
            // The angles φ and ∆φ return the degree sign; the length-based group uses the caller's
            // unit name, while the strain components are shown in percent.
            switch (valueType)
            {
                case DicMapValueTypeDto.PositionPhi: return "°";
                case DicMapValueTypeDto.DeltaPhi: return "°";
                case DicMapValueTypeDto.PositionX:
                case DicMapValueTypeDto.PositionY:
                case DicMapValueTypeDto.PositionZ:
                case DicMapValueTypeDto.PositionRho:
                case DicMapValueTypeDto.DeltaX:
                case DicMapValueTypeDto.DeltaY:
                case DicMapValueTypeDto.DeltaZ:
                case DicMapValueTypeDto.DeltaXY:
                case DicMapValueTypeDto.DeltaXYZ:
                case DicMapValueTypeDto.DeltaRho:
                case DicMapValueTypeDto.DeltaLength:
                    return lengthUnitName;
                case DicMapValueTypeDto.E1Percent:
                case DicMapValueTypeDto.E2Percent:
                case DicMapValueTypeDto.ExPercent:
                case DicMapValueTypeDto.EyPercent:
                case DicMapValueTypeDto.ExyPercent:
                    return "%";
                // Any enum member not listed throws, so a newly added value type must get a case
                // here before it is displayed.
                default:
                    throw new ArgumentOutOfRangeException(nameof(valueType), valueType, null);
            }
        }
    }
}
