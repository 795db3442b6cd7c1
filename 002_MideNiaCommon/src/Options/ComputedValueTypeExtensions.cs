using System;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.Options
{
    /// <summary>
    /// Extension methods to ComputedValueTypeDto.
    /// </summary>
    public static class ComputedValueTypeExtensions
    {
        /// <summary>
        /// The prefix added to the name of the computed quantity item
        /// to overrule the default behavior (from 2 to 2x).
        /// </summary>
        private const string Prefix2XForA10 = "2x ";

        /// <summary>
        /// Determine if the specified computed value type is type A.10 (2x strain or transverse strain).
        /// </summary>
        /// <param name="valueType">The computed value type.</param>
        /// <returns><c>true</c> if the computed value type is of type A.10 (2x strain); otherwise <c>false</c>.</returns>
        private static bool IsA10ValueType(ComputedValueTypeDto valueType)
        {
            // This list decides which items get the "2x " prefix. Most entries share their
            // description text with a non-transverse type (TransverseStrain with Strain, WidthSpan
            // with Length, and so on). The prefix is therefore the only visible difference between
            // the two in the list. A type added here also needs its case in
            // GetComputedValueTypeDescription, or ToComputedQuantityItem throws before the prefix
            // is applied.
            switch (valueType)
            {
                case ComputedValueTypeDto.TransverseStrain:
                case ComputedValueTypeDto.TrueTransverseStrain:
                case ComputedValueTypeDto.WidthSpan:
                case ComputedValueTypeDto.DeltaWidthSpan:
                case ComputedValueTypeDto.AvgTransverseStrain:
                case ComputedValueTypeDto.AvgWidthSpan:
                case ComputedValueTypeDto.AvgDeltaWidthSpan:
                // SegmentIndex shares the ActiveSegmentIndex description. Being listed here, it is
                // told apart by the prefix, while ActiveSegmentIndex gets none.
                case ComputedValueTypeDto.SegmentIndex:
                {
                    return true;
                }
            }

            // Every type not listed above, including AvgTrueTransverseStrain, gets no prefix.
            return false;
        }

        /// <summary>
        /// Determine if the computed value type is configurable with a channel range in the module
        /// Computed Quantity
        /// </summary>
        /// <param name="valueType">The computed value type.</param>
        /// <returns><c>true</c> if the computed value type is configurable with a channel range.</returns>
        public static bool IsConfigurableValueType(this ComputedValueTypeDto valueType)
        {
            // Frame and segment types are excluded from channel ranges. Any other type, including
            // one added to the enum later, is configurable by default unless it is listed here.
            switch (valueType)
            {
                case ComputedValueTypeDto.FrameInfo:
                case ComputedValueTypeDto.FrameIndex:
                case ComputedValueTypeDto.FrameTime:
                case ComputedValueTypeDto.ActiveSegmentIndex:
                case ComputedValueTypeDto.SegmentIndex:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The get computed value type description.
        /// </summary>
        /// <param name="valueType">
        /// The value type.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// If <paramref name="valueType"/> is neither of the supported value types.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="valueType"/> is of the obsolete value type.
        /// </exception>
        /// <returns>
        /// String containing the computed value type description.
        /// </returns>
        private static string GetComputedValueTypeDescription(ComputedValueTypeDto valueType)
        {
            // Left unassigned on purpose. Definite assignment makes the compiler reject any case
            // that neither sets the description nor throws.
            string description;
            switch (valueType)
            {
                case ComputedValueTypeDto.Strain:
                {
                    description = Resources.Strings.Strain;
                    break;
                }

                case ComputedValueTypeDto.TrueStrainPercent:
                {
                    description = Resources.Strings.TrueStrainPercent;
                    break;
                }

                case ComputedValueTypeDto.Length:
                {
                    description = Resources.Strings.Length;
                    break;
                }

                case ComputedValueTypeDto.DeltaLength:
                {
                    description = Resources.Strings.DeltaLength;
                    break;
                }

                case ComputedValueTypeDto.Deflection:
                {
                    // Deflection is read from the Application.Requests resources, not the module's
                    // own Resources.Strings. Editing the module resource file does not change this
                    // text.
                    description = Privenex.Application.Requests.Resources.Strings.Deflection;
                    break;
                }

                case ComputedValueTypeDto.MinDeflection:
                {
                    description = Resources.Strings.MinDeflection;
                    break;
                }

                case ComputedValueTypeDto.MinAbsDeflection:
                {
                    description = Resources.Strings.MinAbsDeflection;
                    break;
                }

                case ComputedValueTypeDto.MaxDeflection:
                {
                    description = Resources.Strings.MaxDeflection;
                    break;
                }

                case ComputedValueTypeDto.MaxAbsDeflection:
                {
                    description = Resources.Strings.MaxAbsDeflection;
                    break;
                }

                case ComputedValueTypeDto.AvgDeflection:
                {
                    description = Resources.Strings.AvgDeflection;
                    break;
                }

                case ComputedValueTypeDto.DeltaMaxDeflection:
                {
                    description = Resources.Strings.DeltaMaxDeflection;
                    break;
                }

                case ComputedValueTypeDto.Sway:
                {
                    description = Resources.Strings.Sway;
                    break;
                }              

                case ComputedValueTypeDto.MinSway:
                {
                    description = Resources.Strings.MinSway;
                    break;
                }

                case ComputedValueTypeDto.MinAbsSway:
                {
                    description = Resources.Strings.MinAbsSway;
                    break;
                }

                case ComputedValueTypeDto.MaxSway:
                {
                    description = Resources.Strings.MaxSway;
                    break;
                }

                case ComputedValueTypeDto.MaxAbsSway:
                {
                    description = Resources.Strings.MaxAbsSway;
                    break;
                }

                case ComputedValueTypeDto.AvgSway:
                {
                    description = Resources.Strings.AvgSway;
                    break;
                }

                case ComputedValueTypeDto.MinStrain:
                {
                    description = Resources.Strings.MinStrain;
                    break;
                }

                case ComputedValueTypeDto.MaxStrain:
                {
                    description = Resources.Strings.MaxStrain;
                    break;
                }

                case ComputedValueTypeDto.AvgStrain:
                {
                    description = Resources.Strings.AvgStrain;
                    break;
                }

                case ComputedValueTypeDto.AvgTrueStrain:
                {
                    description = Resources.Strings.AvgTrueStrain;
                    break;
                }

                case ComputedValueTypeDto.AvgLength:
                {
                    description = Resources.Strings.AvgLength;
                    break;
                }

                case ComputedValueTypeDto.MinDeltaLength:
                {
                    description = Resources.Strings.MinDeltaLength;
                    break;
                }

                case ComputedValueTypeDto.MaxDeltaLength:
                {
                    description = Resources.Strings.MaxDeltaLength;
                    break;
                }

                case ComputedValueTypeDto.AvgDeltaLength:
                {
                    description = Resources.Strings.AvgDeltaLength;
                    break;
                }

                case ComputedValueTypeDto.DeltaLengthX:
                {
                    description = Resources.Strings.DeltaLengthX;
                    break;
                }

                case ComputedValueTypeDto.DeltaLengthY:
                {
                    description = Resources.Strings.DeltaLengthY;
                    break;
                }

                case ComputedValueTypeDto.DeltaLengthZ:
                {
                    description = Resources.Strings.DeltaLengthZ;
                    break;
                }

                case ComputedValueTypeDto.DeltaLengthRho:
                {
                    description = Resources.Strings.DeltaLengthRho;
                    break;
                }

                case ComputedValueTypeDto.DeltaLengthPhi:
                {
                    description = Resources.Strings.DeltaLengthPhi;
                    break;
                }

                // The axis names are fixed literals and are not localized, so they read the same
                // in every culture.
                case ComputedValueTypeDto.X:
                {
                    description = "X";
                    break;
                }

                case ComputedValueTypeDto.Y:
                {
                    description = "Y";
                    break;
                }

                case ComputedValueTypeDto.Z:
                {
                    description = "Z";
                    break;
                }

                case ComputedValueTypeDto.DeltaXY:
                {
                    description = Resources.Strings.DeltaXY;
                    break;
                }

                case ComputedValueTypeDto.DeltaXYZ:
                {
                    description = Resources.Strings.DeltaXYZ;
                    break;
                }

                case ComputedValueTypeDto.DeltaX:
                {
                    description = Resources.Strings.DeltaX;
                    break;
                }

                case ComputedValueTypeDto.DeltaY:
                {
                    description = Resources.Strings.DeltaY;
                    break;
                }

                case ComputedValueTypeDto.DeltaZ:
                {
                    description = Resources.Strings.DeltaZ;
                    break;
                }

                // The Greek symbols are fixed literals, not resource strings, and are not
                // translated.
                case ComputedValueTypeDto.Rho:
                {
                    description = "ρ";
                    break;
                }

                case ComputedValueTypeDto.DeltaRho:
                {
                    description = "Δρ";
                    break;
                }

                case ComputedValueTypeDto.Phi:
                {
                    description = "φ";
                    break;
                }

                case ComputedValueTypeDto.DeltaPhi:
                {
                    description = "Δφ";
                    break;
                }

                case ComputedValueTypeDto.MinTransStrain:
                {
                    description = Resources.Strings.MinTransStrain;
                    break;
                }

                case ComputedValueTypeDto.MaxTransStrain:
                {
                    description = Resources.Strings.MaxTransStrain;
                    break;
                }

                case ComputedValueTypeDto.MinWidth:
                {
                    description = Resources.Strings.MinWidth;
                    break;
                }

                case ComputedValueTypeDto.MaxWidth:
                {
                    description = Resources.Strings.MaxWidth;
                    break;
                }

                case ComputedValueTypeDto.MinDeltaWidth:
                {
                    description = Resources.Strings.MinDeltaWidth;
                    break;
                }

                case ComputedValueTypeDto.MaxDeltaWidth:
                {
                    description = Resources.Strings.MaxDeltaWidth;
                    break;
                }

                case ComputedValueTypeDto.AvgTransStrain:
                {
                    description = Resources.Strings.AvgTransStrain;
                    break;
                }

                case ComputedValueTypeDto.AvgWidth:
                {
                    description = Resources.Strings.AvgWidth;
                    break;
                }

                case ComputedValueTypeDto.AvgDeltaWidth:
                {
                    description = Resources.Strings.AvgDeltaWidth;
                    break;
                }

                case ComputedValueTypeDto.MinWidthPrecisionNormal:
                {
                    description = Resources.Strings.MinWidthPrecisionNormal;
                    break;
                }

                case ComputedValueTypeDto.MinWidthPrecisionEuclidean:
                {
                    description = Resources.Strings.MinWidthPrecisionEuclidean;
                    break;
                }

                // The obsolete type throws ArgumentException rather than reaching the default.
                // Callers can therefore tell a known but retired type apart from an unmapped one.
                case ComputedValueTypeDto.MinWidthPrecisionNormalObsolete:
                {
                    throw new ArgumentException("The value type is obsolete", nameof(valueType));
                }

                case ComputedValueTypeDto.Twist:
                {
                    description = Resources.Strings.Twist;
                    break;
                }

                case ComputedValueTypeDto.ShearStrain:
                {
                    description = Resources.Strings.ShearStrain;
                    break;
                }

                case ComputedValueTypeDto.XAxisCcwAngle:
                {
                    description = Resources.Strings.XAxisCcwAngle;
                    break;
                }

                case ComputedValueTypeDto.XzCcwAngle:
                {
                    description = Resources.Strings.XzCcwAngle;
                    break;
                }

                case ComputedValueTypeDto.YzCcwAngle:
                {
                    description = Resources.Strings.YzCcwAngle;
                    break;
                }

                case ComputedValueTypeDto.DeltaCcwAngle:
                {
                    description = Resources.Strings.DeltaCcwAngle;
                    break;
                }

                case ComputedValueTypeDto.DeltaXzCcwAngle:
                {
                    description = Resources.Strings.DeltaXzCcwAngle;
                    break;
                }

                case ComputedValueTypeDto.DeltaYzCcwAngle:
                {
                    description = Resources.Strings.DeltaYzCcwAngle;
                    break;
                }

                case ComputedValueTypeDto.MinDeltaX:
                {
                    description = Resources.Strings.MinDeltaX;
                    break;
                }

                case ComputedValueTypeDto.AvgDeltaX:
                {
                    description = Resources.Strings.AvgDeltaX;
                    break;
                }

                case ComputedValueTypeDto.MaxDeltaX:
                {
                    description = Resources.Strings.MaxDeltaX;
                    break;
                }

                case ComputedValueTypeDto.MinDeltaY:
                {
                    description = Resources.Strings.MinDeltaY;
                    break;
                }

                case ComputedValueTypeDto.AvgDeltaY:
                {
                    description = Resources.Strings.AvgDeltaY;
                    break;
                }

                case ComputedValueTypeDto.MaxDeltaY:
                {
                    description = Resources.Strings.MaxDeltaY;
                    break;
                }

                case ComputedValueTypeDto.MinDeltaZ:
                {
                    description = Resources.Strings.MinDeltaZ;
                    break;
                }

                case ComputedValueTypeDto.AvgDeltaZ:
                {
                    description = Resources.Strings.AvgDeltaZ;
                    break;
                }

                case ComputedValueTypeDto.MaxDeltaZ:
                {
                    description = Resources.Strings.MaxDeltaZ;
                    break;
                }

                case ComputedValueTypeDto.MinDeltaXY:
                {
                    description = Resources.Strings.MinDeltaXY;
                    break;
                }

                case ComputedValueTypeDto.AvgDeltaXY:
                {
                    description = Resources.Strings.AvgDeltaXY;
                    break;
                }

                case ComputedValueTypeDto.MaxDeltaXY:
                {
                    description = Resources.Strings.MaxDeltaXY;
                    break;
                }

                case ComputedValueTypeDto.MinDeltaXYZ:
                {
                    description = Resources.Strings.MinDeltaXYZ;
                    break;
                }

                case ComputedValueTypeDto.AvgDeltaXYZ:
                {
                    description = Resources.Strings.AvgDeltaXYZ;
                    break;
                }

                case ComputedValueTypeDto.MaxDeltaXYZ:
                {
                    description = Resources.Strings.MaxDeltaXYZ;
                    break;
                }

                case ComputedValueTypeDto.MinE1:
                {
                    description = Resources.Strings.MinE1;
                    break;
                }

                case ComputedValueTypeDto.AvgE1:
                {
                    description = Resources.Strings.AvgE1;
                    break;
                }

                case ComputedValueTypeDto.MaxE1:
                {
                    description = Resources.Strings.MaxE1;
                    break;
                }

                case ComputedValueTypeDto.MinE2:
                {
                    description = Resources.Strings.MinE2;
                    break;
                }

                case ComputedValueTypeDto.AvgE2:
                {
                    description = Resources.Strings.AvgE2;
                    break;
                }

                case ComputedValueTypeDto.MaxE2:
                {
                    description = Resources.Strings.MaxE2;
                    break;
                }

                case ComputedValueTypeDto.MinEx:
                {
                    description = Resources.Strings.MinEx;
                    break;
                }

                case ComputedValueTypeDto.AvgEx:
                {
                    description = Resources.Strings.AvgEx;
                    break;
                }

                case ComputedValueTypeDto.MaxEx:
                {
                    description = Resources.Strings.MaxEx;
                    break;
                }

                case ComputedValueTypeDto.MinEy:
                {
                    description = Resources.Strings.MinEy;
                    break;
                }

                case ComputedValueTypeDto.AvgEy:
                {
                    description = Resources.Strings.AvgEy;
                    break;
                }

                case ComputedValueTypeDto.MaxEy:
                {
                    description = Resources.Strings.MaxEy;
                    break;
                }

                case ComputedValueTypeDto.MinExy:
                {
                    description = Resources.Strings.MinExy;
                    break;
                }

                case ComputedValueTypeDto.AvgExy:
                {
                    description = Resources.Strings.AvgExy;
                    break;
                }

                case ComputedValueTypeDto.MaxExy:
                {
                    description = Resources.Strings.MaxExy;
                    break;
                }

                case ComputedValueTypeDto.MinDeltaRho:
                {
                    description = Resources.Strings.MinDeltaRho;
                    break;
                }

                case ComputedValueTypeDto.AvgDeltaRho:
                {
                    description = Resources.Strings.AvgDeltaRho;
                    break;
                }

                case ComputedValueTypeDto.MaxDeltaRho:
                {
                    description = Resources.Strings.MaxDeltaRho;
                    break;
                }

                case ComputedValueTypeDto.MinDeltaPhi:
                {
                    description = Resources.Strings.MinDeltaPhi;
                    break;
                }

                case ComputedValueTypeDto.AvgDeltaPhi:
                {
                    description = Resources.Strings.AvgDeltaPhi;
                    break;
                }

                case ComputedValueTypeDto.MaxDeltaPhi:
                {
                    description = Resources.Strings.MaxDeltaPhi;
                    break;
                }

                // The transverse cases reuse the longitudinal strings, so the two types read the
                // same in the list. The "2x " prefix from IsA10ValueType is what tells them apart.
                case ComputedValueTypeDto.TransverseStrain:
                {
                    // The new transverse strain now provide the same semantics as the old strain value.
                    description = Resources.Strings.Strain;
                    break;
                }

                case ComputedValueTypeDto.TrueTransverseStrain:
                {
                    // The new transverse true strain now provide the same semantics as the old true strain value.
                    description = Resources.Strings.TrueStrainPercent;
                    break;
                }

                case ComputedValueTypeDto.WidthSpan:
                {
                    // The new width span now provide the same semantics as the old true length value.
                    description = Resources.Strings.Length;
                    break;
                }

                case ComputedValueTypeDto.DeltaWidthSpan:
                {
                    // The new delta width span now provide the same semantics as the old delta length value.
                    description = Resources.Strings.DeltaLength;
                    break;
                }

                // AvgTransverseStrain reuses the AvgStrain text and is prefixed as an A.10 type.
                case ComputedValueTypeDto.AvgTransverseStrain:
                {
                    description = Resources.Strings.AvgStrain;
                    break;
                }

                // AvgTrueTransverseStrain reuses the AvgTrueStrain text. It is not in the A.10
                // list, so it gets no prefix and reads the same as AvgTrueStrain.
                case ComputedValueTypeDto.AvgTrueTransverseStrain:
                {
                    description = Resources.Strings.AvgTrueStrain;
                    break;
                }

                case ComputedValueTypeDto.AvgWidthSpan:
                {
                    // The new avg width span now provide the same semantics as the old avg length value.
                    description = Resources.Strings.AvgLength;
                    break;
                }

                case ComputedValueTypeDto.AvgDeltaWidthSpan:
                {
                    // The new avg delta width span now provide the same semantics as the old avg delta length value.
                    description = Resources.Strings.AvgDeltaLength;
                    break;
                }

                case ComputedValueTypeDto.CrackLength:
                {
                    description = Resources.Strings.CrackLength;
                    break;
                }

                case ComputedValueTypeDto.PoissonsRatio:
                {
                    description = Resources.Strings.PoissonsRatio;
                    break;
                }

                case ComputedValueTypeDto.RValue:
                {
                    description = Resources.Strings.RValue;
                    break;
                }

                case ComputedValueTypeDto.Velocity:
                {
                    description = Resources.Strings.Velocity;
                    break;
                }

                case ComputedValueTypeDto.VelocityX:
                {
                    description = Resources.Strings.VelocityX;
                    break;
                }

                case ComputedValueTypeDto.VelocityY:
                {
                    description = Resources.Strings.VelocityY;
                    break;
                }

                case ComputedValueTypeDto.VelocityZ:
                {
                    description = Resources.Strings.VelocityZ;
                    break;
                }

                case ComputedValueTypeDto.VelocityLengthX:
                {
                    description = Resources.Strings.VelocityLengthX;
                    break;
                }

                case ComputedValueTypeDto.VelocityLengthY:
                {
                    description = Resources.Strings.VelocityLengthY;
                    break;
                }

                case ComputedValueTypeDto.VelocityLengthZ:
                {
                    description = Resources.Strings.VelocityLengthZ;
                    break;
                }

                case ComputedValueTypeDto.VelocityLength:
                {
                    description = Resources.Strings.VelocityLength;
                    break;
                }

                case ComputedValueTypeDto.Acceleration:
                {
                    // Acceleration also comes from the Application.Requests resources, unlike its
                    // X, Y, Z and length variants below.
                    description = Privenex.Application.Requests.Resources.Strings.Acceleration;
                    break;
                }

                case ComputedValueTypeDto.AccelerationX:
                {
                    description = Resources.Strings.AccelerationX;
                    break;
                }

                case ComputedValueTypeDto.AccelerationY:
                {
                    description = Resources.Strings.AccelerationY;
                    break;
                }

                case ComputedValueTypeDto.AccelerationZ:
                {
                    description = Resources.Strings.AccelerationZ;
                    break;
                }

                case ComputedValueTypeDto.AccelerationLengthX:
                {
                    description = Resources.Strings.AccelerationLengthX;
                    break;
                }

                case ComputedValueTypeDto.AccelerationLengthY:
                {
                    description = Resources.Strings.AccelerationLengthY;
                    break;
                }

                case ComputedValueTypeDto.AccelerationLengthZ:
                {
                    description = Resources.Strings.AccelerationLengthZ;
                    break;
                }

                case ComputedValueTypeDto.AccelerationLength:
                {
                    description = Resources.Strings.AccelerationLength;
                    break;
                }

                case ComputedValueTypeDto.Frequency:
                {
                    description = Resources.Strings.Frequency;
                    break;
                }

                case ComputedValueTypeDto.FrequencyX:
                {
                    description = Resources.Strings.FrequencyX;
                    break;
                }

                case ComputedValueTypeDto.FrequencyY:
                {
                    description = Resources.Strings.FrequencyY;
                    break;
                }

                case ComputedValueTypeDto.FrequencyZ:
                {
                    description = Resources.Strings.FrequencyZ;
                    break;
                }

                case ComputedValueTypeDto.ActiveSegmentIndex:
                {
                    description = Resources.Strings.ActiveSegmentIndex;
                    break;
                }

                // SegmentIndex deliberately maps to the ActiveSegmentIndex string. Only the "2x "
                // prefix separates the two items.
                case ComputedValueTypeDto.SegmentIndex:
                {
                    description = Resources.Strings.ActiveSegmentIndex;
                    break;
                }

                case ComputedValueTypeDto.FrameInfo:
                {
                    description = Resources.Strings.FrameInfo;
                    break;
                }

                // FrameIndex and FrameTime both show the FrameInfo text. All three frame types
                // read the same, and none of them accept a channel range.
                case ComputedValueTypeDto.FrameIndex:
                {
                    description = Resources.Strings.FrameInfo;
                    break;
                }

                case ComputedValueTypeDto.FrameTime:
                {
                    description = Resources.Strings.FrameInfo;
                    break;
                }

                case ComputedValueTypeDto.InputChannel:
                {
                    description = Resources.Strings.InputChannel;
                    break;
                }

                // Custom maps to the CustomValue resource, not to a string named after the enum
                // member.
                case ComputedValueTypeDto.Custom:
                {
                    description = Resources.Strings.CustomValue;
                    break;
                }

                default:
                {
                    // Any enum member without a case ends here. Adding a value to
                    // ComputedValueTypeDto without a case here makes ToComputedQuantityItem throw
                    // for it.
                    throw new ArgumentOutOfRangeException(nameof(valueType), valueType, string.Format("ValueType {0} does not have a mapping to its description.", valueType));
                }
            }

            return description;
        }
    
        /// <summary>
        /// The localize computed quantity item.
        /// </summary>
        /// <param name="valueType">
        /// The value type.
        /// </param>
        /// <param name="unitName">
        /// The unit name.
        /// </param>
        /// <param name="isSelected">
        /// Option to set initial conditions (not selected by default).
        /// </param>
        /// <param name="canBeAveraged">
        /// Option to set initial conditions (not averaged by default).
        /// </param>
        public static ComputedQuantityItem ToComputedQuantityItem(
            this ComputedValueTypeDto valueType,
            string unitName,
            bool isSelected = false,
            bool canBeAveraged = false)
        {
            // The description is resolved before the item is built. An obsolete or unmapped type
            // throws here and no item is created.
            var description = GetComputedValueTypeDescription(valueType);

            // The unit name is passed through as given. This method does not check or localize it.
            ComputedQuantityItem computedQuantityItem = new ComputedQuantityItem(valueType, description, unitName)
            {
                NamePrefix = IsA10ValueType(valueType) ? Prefix2XForA10 : null,
                IsSelected = isSelected,
                CanBeAveraged = canBeAveraged
            };

            // A new item is returned on every call. Callers that keep a list need to compare items
            // by value type, not by reference.
            return computedQuantityItem;
        }
    }
}
