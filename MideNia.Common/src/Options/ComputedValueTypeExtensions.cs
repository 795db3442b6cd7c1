/*
 * Turns a ComputedValueTypeDto into a ComputedQuantityItem for display. ToComputedQuantityItem
 * first looks up a text for the type through one large switch, then builds the item with the
 * caller's unit and flags, and gives the nine types of the A.10 group the "2x " name prefix. A
 * separate extension decides whether a type may be given a channel range; it excludes the frame
 * information types and both active segment index types. The class keeps no state of its own, so
 * its methods can be called in any order. An enum value with no text mapping makes item
 * construction throw instead of returning an item.
 */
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
            // This is an opt-in list. A type belongs to the A.10 group only if it is named below,
            // so a new 2X enum value stays unprefixed until it is added here.
            switch (valueType)
            {
                case ComputedValueTypeDto.StrainPercent2X:
                case ComputedValueTypeDto.TrueStrainPercent2X:
                case ComputedValueTypeDto.Length2X:
                case ComputedValueTypeDto.DeltaLength2X:
                case ComputedValueTypeDto.AverageStrainPercent2X:
                case ComputedValueTypeDto.AverageTrueStrainPercent2X:
                case ComputedValueTypeDto.AverageLength2X:
                case ComputedValueTypeDto.AverageDeltaLength2X:
                // ActiveSegmentIndex2X is in the group even though it is not a strain or length
                // quantity. Its item therefore gets the prefix, although IsConfigurableValueType
                // reports false for it.
                case ComputedValueTypeDto.ActiveSegmentIndex2X:
                {
                    // All nine cases fall through to this single return. The same set of values,
                    // apart from ActiveSegmentIndex2X, forms the 2X block near the end of
                    // GetComputedValueTypeDescription.
                    return true;
                }
            }

            // Every type not listed above gets no prefix.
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
            // Unlike IsA10ValueType, this switch is an opt-out list. Only the five named values
            // return false. Any other value returns true, including an undefined integer cast to
            // the enum.
            switch (valueType)
            {
                case ComputedValueTypeDto.FrameId:
                case ComputedValueTypeDto.AbsoluteFrameTimeStampSeconds:
                case ComputedValueTypeDto.RelativeFrameTimeStampSeconds:
                case ComputedValueTypeDto.ActiveSegmentIndex:
                case ComputedValueTypeDto.ActiveSegmentIndex2X:
                    // Frame id and both frame time stamps share the FrameInfo text in
                    // GetComputedValueTypeDescription. They are excluded together with the plain
                    // and 2X active segment index types.
                    return false;
                default:
                    // Because the default is true, this method and GetComputedValueTypeDescription
                    // do not check each other. A value that the description switch rejects with an
                    // exception is still reported here as configurable.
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
        /// <returns>
        /// String containing the computed value type description.
        /// </returns>
        private static string GetComputedValueTypeDescription(ComputedValueTypeDto valueType)
        {
            // Every case that breaks assigns this variable, and the default throws. Definite
            // assignment therefore holds at the final return without an initial value.
            string description;
            // Each case maps one enum value to one text, but several values share a text, such as
            // StrainPercent and StrainPercent2X or the three frame types. The text alone does not
            // identify the type, which is why ToComputedQuantityItem passes both the enum value
            // and the text to the item.
            switch (valueType)
            {
                // StrainPercent reads the Strain resource, not one named after the Percent suffix.
                // Its 2X counterpart reads the same resource, so the two items differ only by the
                // prefix.
                case ComputedValueTypeDto.StrainPercent:
                {
                    description = Resources.Strings.Strain;
                    break;
                }

                case ComputedValueTypeDto.TrueStrainPercent:
                {
                    description = Resources.Strings.TrueStrainPercent;
                    break;
                }

                // Length and DeltaLength are base texts. Length2X and DeltaLength2X reuse them
                // further down.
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

                // Deflection is the one deflection case that reads its text from the
                // Privenex.Application.Requests resource class. Its Min, Max, Average and DeltaMax
                // siblings all read from Resources.Strings.
                case ComputedValueTypeDto.Deflection:
                {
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

                // In resource names the Average prefix is shortened to Avg, so AverageDeflection
                // maps to AvgDeflection. The same rule applies to the Average cases that follow.
                case ComputedValueTypeDto.AverageDeflection:
                {
                    description = Resources.Strings.AvgDeflection;
                    break;
                }

                case ComputedValueTypeDto.DeltaMaxDeflection:
                {
                    description = Resources.Strings.DeltaMaxDeflection;
                    break;
                }

                // Sway has the same base, min, min-abs, max, max-abs and average entries as
                // deflection, but there is no delta-max case for sway.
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

                case ComputedValueTypeDto.AverageSway:
                {
                    description = Resources.Strings.AvgSway;
                    break;
                }

                // Min, max and average strain use resource names without the Percent suffix. For
                // example, MaxStrainPercent reads MaxStrain.
                case ComputedValueTypeDto.MinStrainPercent:
                {
                    description = Resources.Strings.MinStrain;
                    break;
                }

                case ComputedValueTypeDto.MaxStrainPercent:
                {
                    description = Resources.Strings.MaxStrain;
                    break;
                }

                case ComputedValueTypeDto.AverageStrainPercent:
                {
                    description = Resources.Strings.AvgStrain;
                    break;
                }

                // Average true strain has its own AvgTrueStrain text. AverageTrueStrainPercent2X
                // reuses that text further down.
                case ComputedValueTypeDto.AverageTrueStrainPercent:
                {
                    description = Resources.Strings.AvgTrueStrain;
                    break;
                }

                case ComputedValueTypeDto.AverageLength:
                {
                    description = Resources.Strings.AvgLength;
                    break;
                }

                // The length statistics cover min, max and average of the length delta, but only
                // the average of length itself.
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

                case ComputedValueTypeDto.AverageDeltaLength:
                {
                    description = Resources.Strings.AvgDeltaLength;
                    break;
                }

                // The per-axis and polar length deltas each read their own resource, named like
                // the enum value.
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

                // The plain coordinate names are string literals, not resources. X, Y and Z
                // therefore look the same in every culture, while the delta positions below are
                // localized.
                case ComputedValueTypeDto.PositionX:
                {
                    description = "X";
                    break;
                }

                case ComputedValueTypeDto.PositionY:
                {
                    description = "Y";
                    break;
                }

                case ComputedValueTypeDto.PositionZ:
                {
                    description = "Z";
                    break;
                }

                // Delta positions read resources, unlike plain coordinates. PositionDeltaXY and
                // PositionDeltaXYZ map to DeltaXY and DeltaXYZ.
                case ComputedValueTypeDto.PositionDeltaXY:
                {
                    description = Resources.Strings.DeltaXY;
                    break;
                }

                case ComputedValueTypeDto.PositionDeltaXYZ:
                {
                    description = Resources.Strings.DeltaXYZ;
                    break;
                }

                case ComputedValueTypeDto.PositionDeltaX:
                {
                    description = Resources.Strings.DeltaX;
                    break;
                }

                case ComputedValueTypeDto.PositionDeltaY:
                {
                    description = Resources.Strings.DeltaY;
                    break;
                }

                case ComputedValueTypeDto.PositionDeltaZ:
                {
                    description = Resources.Strings.DeltaZ;
                    break;
                }

                // Polar coordinates also use literal Greek letters, with a Δ prefix for their
                // deltas; PositionDeltaPhi yields "Δφ". The area statistics AreaMinDeltaPhi and
                // the others do not use literals: they read MinDeltaPhi and similar resources.
                case ComputedValueTypeDto.PositionRho:
                {
                    description = "ρ";
                    break;
                }

                case ComputedValueTypeDto.PositionDeltaRho:
                {
                    description = "Δρ";
                    break;
                }

                case ComputedValueTypeDto.PositionPhi:
                {
                    description = "φ";
                    break;
                }

                case ComputedValueTypeDto.PositionDeltaPhi:
                {
                    description = "Δφ";
                    break;
                }

                // Transverse strain, width and delta width each have min and max entries, and
                // average entries follow after the width precision pair. Resource names drop
                // Percent and shorten Trans, as in MinTransStrain.
                case ComputedValueTypeDto.MinTransStrainPercent:
                {
                    description = Resources.Strings.MinTransStrain;
                    break;
                }

                case ComputedValueTypeDto.MaxTransStrainPercent:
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

                case ComputedValueTypeDto.AverageTransStrainPercent:
                {
                    description = Resources.Strings.AvgTransStrain;
                    break;
                }

                case ComputedValueTypeDto.AverageWidth:
                {
                    description = Resources.Strings.AvgWidth;
                    break;
                }

                case ComputedValueTypeDto.AverageDeltaWidth:
                {
                    description = Resources.Strings.AvgDeltaWidth;
                    break;
                }

                // The two minimum-width precision variants, normal and Euclidean, read separate
                // texts. They have no max or average counterpart here.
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

                // Twist and shear strain drop their unit suffixes in the resource names, reading
                // Twist and ShearStrain.
                case ComputedValueTypeDto.TwistDegrees:
                {
                    description = Resources.Strings.Twist;
                    break;
                }

                case ComputedValueTypeDto.ShearStrainPercent:
                {
                    description = Resources.Strings.ShearStrain;
                    break;
                }

                // The XY angle reads XAxisCcwAngle and its delta reads DeltaCcwAngle. The XZ and
                // YZ angles read plane-named texts such as XzCcwAngle and DeltaYzCcwAngle.
                case ComputedValueTypeDto.CcwAngleDegreesXY:
                {
                    description = Resources.Strings.XAxisCcwAngle;
                    break;
                }

                case ComputedValueTypeDto.CcwAngleDegreesXZ:
                {
                    description = Resources.Strings.XzCcwAngle;
                    break;
                }

                case ComputedValueTypeDto.CcwAngleDegreesYZ:
                {
                    description = Resources.Strings.YzCcwAngle;
                    break;
                }

                case ComputedValueTypeDto.DeltaCcwAngleDegreesXY:
                {
                    description = Resources.Strings.DeltaCcwAngle;
                    break;
                }

                case ComputedValueTypeDto.DeltaCcwAngleDegreesXZ:
                {
                    description = Resources.Strings.DeltaXzCcwAngle;
                    break;
                }

                case ComputedValueTypeDto.DeltaCcwAngleDegreesYZ:
                {
                    description = Resources.Strings.DeltaYzCcwAngle;
                    break;
                }

                // Area statistics come in Min, Avg and Max triples for each quantity, and the Area
                // prefix is dropped from the resource name. For example, AreaMinDeltaX reads
                // MinDeltaX, the same resource name pattern the plain position deltas would
                // suggest.
                case ComputedValueTypeDto.AreaMinDeltaX:
                {
                    description = Resources.Strings.MinDeltaX;
                    break;
                }

                case ComputedValueTypeDto.AreaAvgDeltaX:
                {
                    description = Resources.Strings.AvgDeltaX;
                    break;
                }

                case ComputedValueTypeDto.AreaMaxDeltaX:
                {
                    description = Resources.Strings.MaxDeltaX;
                    break;
                }

                case ComputedValueTypeDto.AreaMinDeltaY:
                {
                    description = Resources.Strings.MinDeltaY;
                    break;
                }

                case ComputedValueTypeDto.AreaAvgDeltaY:
                {
                    description = Resources.Strings.AvgDeltaY;
                    break;
                }

                case ComputedValueTypeDto.AreaMaxDeltaY:
                {
                    description = Resources.Strings.MaxDeltaY;
                    break;
                }

                case ComputedValueTypeDto.AreaMinDeltaZ:
                {
                    description = Resources.Strings.MinDeltaZ;
                    break;
                }

                case ComputedValueTypeDto.AreaAvgDeltaZ:
                {
                    description = Resources.Strings.AvgDeltaZ;
                    break;
                }

                case ComputedValueTypeDto.AreaMaxDeltaZ:
                {
                    description = Resources.Strings.MaxDeltaZ;
                    break;
                }

                // The combined XY and XYZ area deltas follow the same triple pattern.
                // AreaMaxDeltaXYZ reads MaxDeltaXYZ.
                case ComputedValueTypeDto.AreaMinDeltaXY:
                {
                    description = Resources.Strings.MinDeltaXY;
                    break;
                }

                case ComputedValueTypeDto.AreaAvgDeltaXY:
                {
                    description = Resources.Strings.AvgDeltaXY;
                    break;
                }

                case ComputedValueTypeDto.AreaMaxDeltaXY:
                {
                    description = Resources.Strings.MaxDeltaXY;
                    break;
                }

                case ComputedValueTypeDto.AreaMinDeltaXYZ:
                {
                    description = Resources.Strings.MinDeltaXYZ;
                    break;
                }

                case ComputedValueTypeDto.AreaAvgDeltaXYZ:
                {
                    description = Resources.Strings.AvgDeltaXYZ;
                    break;
                }

                case ComputedValueTypeDto.AreaMaxDeltaXYZ:
                {
                    description = Resources.Strings.MaxDeltaXYZ;
                    break;
                }

                // The area strain components E1, E2, Ex, Ey and Exy drop both the Area prefix and
                // the Percent suffix. For example, AreaAvgExyPercent reads AvgExy.
                case ComputedValueTypeDto.AreaMinE1Percent:
                {
                    description = Resources.Strings.MinE1;
                    break;
                }

                case ComputedValueTypeDto.AreaAvgE1Percent:
                {
                    description = Resources.Strings.AvgE1;
                    break;
                }

                case ComputedValueTypeDto.AreaMaxE1Percent:
                {
                    description = Resources.Strings.MaxE1;
                    break;
                }

                case ComputedValueTypeDto.AreaMinE2Percent:
                {
                    description = Resources.Strings.MinE2;
                    break;
                }

                case ComputedValueTypeDto.AreaAvgE2Percent:
                {
                    description = Resources.Strings.AvgE2;
                    break;
                }

                case ComputedValueTypeDto.AreaMaxE2Percent:
                {
                    description = Resources.Strings.MaxE2;
                    break;
                }

                case ComputedValueTypeDto.AreaMinExPercent:
                {
                    description = Resources.Strings.MinEx;
                    break;
                }

                case ComputedValueTypeDto.AreaAvgExPercent:
                {
                    description = Resources.Strings.AvgEx;
                    break;
                }

                case ComputedValueTypeDto.AreaMaxExPercent:
                {
                    description = Resources.Strings.MaxEx;
                    break;
                }

                case ComputedValueTypeDto.AreaMinEyPercent:
                {
                    description = Resources.Strings.MinEy;
                    break;
                }

                case ComputedValueTypeDto.AreaAvgEyPercent:
                {
                    description = Resources.Strings.AvgEy;
                    break;
                }

                case ComputedValueTypeDto.AreaMaxEyPercent:
                {
                    description = Resources.Strings.MaxEy;
                    break;
                }

                case ComputedValueTypeDto.AreaMinExyPercent:
                {
                    description = Resources.Strings.MinExy;
                    break;
                }

                case ComputedValueTypeDto.AreaAvgExyPercent:
                {
                    description = Resources.Strings.AvgExy;
                    break;
                }

                case ComputedValueTypeDto.AreaMaxExyPercent:
                {
                    description = Resources.Strings.MaxExy;
                    break;
                }

                // The polar area deltas close the area block with the same Min, Avg and Max
                // triples for rho and phi.
                case ComputedValueTypeDto.AreaMinDeltaRho:
                {
                    description = Resources.Strings.MinDeltaRho;
                    break;
                }

                case ComputedValueTypeDto.AreaAvgDeltaRho:
                {
                    description = Resources.Strings.AvgDeltaRho;
                    break;
                }

                case ComputedValueTypeDto.AreaMaxDeltaRho:
                {
                    description = Resources.Strings.MaxDeltaRho;
                    break;
                }

                case ComputedValueTypeDto.AreaMinDeltaPhi:
                {
                    description = Resources.Strings.MinDeltaPhi;
                    break;
                }

                case ComputedValueTypeDto.AreaAvgDeltaPhi:
                {
                    description = Resources.Strings.AvgDeltaPhi;
                    break;
                }

                case ComputedValueTypeDto.AreaMaxDeltaPhi:
                {
                    description = Resources.Strings.MaxDeltaPhi;
                    break;
                }

                // From this case through AverageDeltaLength2X, each 2X type reads the exact
                // resource of its non-2X counterpart. Together with ActiveSegmentIndex2X, these
                // are the nine types in IsA10ValueType, so the finished items are told apart only
                // by the "2x " prefix.
                case ComputedValueTypeDto.StrainPercent2X:
                {
                    // The new transverse strain now provide the same semantics as the old strain value.
                    description = Resources.Strings.Strain;
                    break;
                }

                case ComputedValueTypeDto.TrueStrainPercent2X:
                {
                    // The new transverse true strain now provide the same semantics as the old true strain value.
                    description = Resources.Strings.TrueStrainPercent;
                    break;
                }

                case ComputedValueTypeDto.Length2X:
                {
                    // The new width span now provide the same semantics as the old true length value.
                    description = Resources.Strings.Length;
                    break;
                }

                case ComputedValueTypeDto.DeltaLength2X:
                {
                    // The new delta width span now provide the same semantics as the old delta length value.
                    description = Resources.Strings.DeltaLength;
                    break;
                }

                // AverageStrainPercent2X reads AvgStrain, the same resource as
                // AverageStrainPercent above.
                case ComputedValueTypeDto.AverageStrainPercent2X:
                {
                    description = Resources.Strings.AvgStrain;
                    break;
                }

                // AvgTrueTransverseStrain reuses the AvgTrueStrain text and is prefixed as an A.10 type.
                case ComputedValueTypeDto.AverageTrueStrainPercent2X:
                {
                    description = Resources.Strings.AvgTrueStrain;
                    break;
                }

                case ComputedValueTypeDto.AverageLength2X:
                {
                    // The new avg width span now provide the same semantics as the old avg length value.
                    description = Resources.Strings.AvgLength;
                    break;
                }

                case ComputedValueTypeDto.AverageDeltaLength2X:
                {
                    // The new avg delta width span now provide the same semantics as the old avg delta length value.
                    description = Resources.Strings.AvgDeltaLength;
                    break;
                }

                // Crack length, Poisson's ratio and R value are single quantities without min, max
                // or average variants.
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

                // Velocity has a base entry, per-axis X, Y and Z entries, and Length variants for
                // each axis plus an overall VelocityLength. Each reads its own resource with the
                // same name.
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

                // Like Deflection, the base Acceleration text comes from the
                // Privenex.Application.Requests resource class. Its axis and Length variants below
                // read from Resources.Strings.
                case ComputedValueTypeDto.Acceleration:
                {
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

                // Frequency resource names drop the Hz unit, so FrequencyHzX reads FrequencyX.
                case ComputedValueTypeDto.FrequencyHz:
                {
                    description = Resources.Strings.Frequency;
                    break;
                }

                case ComputedValueTypeDto.FrequencyHzX:
                {
                    description = Resources.Strings.FrequencyX;
                    break;
                }

                case ComputedValueTypeDto.FrequencyHzY:
                {
                    description = Resources.Strings.FrequencyY;
                    break;
                }

                case ComputedValueTypeDto.FrequencyHzZ:
                {
                    description = Resources.Strings.FrequencyZ;
                    break;
                }

                // ActiveSegmentIndex and ActiveSegmentIndex2X share one text. Both are excluded
                // from channel ranges, and only the 2X one gets the "2x " prefix.
                case ComputedValueTypeDto.ActiveSegmentIndex:
                {
                    description = Resources.Strings.ActiveSegmentIndex;
                    break;
                }

                case ComputedValueTypeDto.ActiveSegmentIndex2X:
                {
                    description = Resources.Strings.ActiveSegmentIndex;
                    break;
                }

                // FrameId and both frame time stamps, absolute and relative, map to the single
                // FrameInfo text. Three different types therefore produce the same description.
                case ComputedValueTypeDto.FrameId:
                {
                    description = Resources.Strings.FrameInfo;
                    break;
                }

                case ComputedValueTypeDto.AbsoluteFrameTimeStampSeconds:
                {
                    description = Resources.Strings.FrameInfo;
                    break;
                }

                case ComputedValueTypeDto.RelativeFrameTimeStampSeconds:
                {
                    description = Resources.Strings.FrameInfo;
                    break;
                }

                // InputValue reads the InputChannel resource, not one named after the enum value.
                case ComputedValueTypeDto.InputValue:
                {
                    description = Resources.Strings.InputChannel;
                    break;
                }

                case ComputedValueTypeDto.CustomValue:
                {
                    description = Resources.Strings.CustomValue;
                    break;
                }

                // Reached by any enum value without a case above, including an undefined integer
                // cast to the enum. No fallback text is produced.
                default:
                {
                    // The exception carries the parameter name, the offending value and a message.
                    // An undefined value formats as its number in that message, and a defined but
                    // unmapped one formats as its name.
                    throw new ArgumentOutOfRangeException(nameof(valueType), valueType, string.Format("ValueType {0} does not have a mapping to its description.", valueType));
                }
            }

            // Only reached after a case assigned a text. The text is returned as read from the
            // resource or literal, with no prefix or unit added here.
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
            // The description is resolved before the item is built. An unmapped type
            // throws here and no item is created.
            var description = GetComputedValueTypeDescription(valueType);

            // The constructor receives the type, the text and unitName unchanged, and this method
            // does not check unitName. The initializer then sets the prefix and both flags. For
            // example, StrainPercent2X with unit "%" yields the Strain text, NamePrefix "2x ",
            // IsSelected false and CanBeAveraged false, while StrainPercent with the same
            // arguments differs only by a null NamePrefix.
            ComputedQuantityItem computedQuantityItem = new ComputedQuantityItem(valueType, description, unitName)
            {
                NamePrefix = IsA10ValueType(valueType) ? Prefix2XForA10 : null,
                IsSelected = isSelected,
                CanBeAveraged = canBeAveraged
            };

            // Each call builds a new item; nothing is cached or shared between calls.
            return computedQuantityItem;
        }
    }
}
