/*
 * Maps each ComputedValueType to the unit text that goes with it, and sorts the types into
 * spectrum, frequency, strain and obsolete groups. GetUnitName builds every length-based unit
 * (plain length, per second, per second squared) from the length unit name the caller passes in.
 * It returns fixed text for every other listed type. The group tests are plain pattern matches,
 * except IsObsolete, which reads attributes off the enum member by reflection. None of the methods
 * keeps state, so they can be called in any order.
 */
using System;

namespace Privenex.Domain.Methods.Values;

/// <summary>
/// Extension methods for <see cref="ComputedValueType"/> enum.
/// </summary>
public static class ComputedValueTypeExtensions
{
    /// <summary>
    /// Gets string unit name for each <see cref="ComputedValueType"/>.
    /// </summary>
    /// <param name="valueType"><see cref="ComputedValueType"/> to get unit name for.</param>
    /// <param name="lengthUnitName">Name of the length unit. Required for values with <paramref name="valueType"/> of camera length unit.</param>
    /// <returns>Stringified unit name.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="lengthUnitName"/> is required but not provided.</exception>
    /// <exception cref="ArgumentOutOfRangeException">If the <paramref name="valueType"/> does not have mapping to string.</exception>
    public static string GetUnitName(this ComputedValueType valueType, string? lengthUnitName)
    {
        // Each arm lists every type that shares one unit. A null lengthUnitName only throws in the
        // length, velocity and acceleration arms, so GetUnitName(StrainPercent, null) still
        // returns "%". With "mm", PositionX gives "mm", VelocityX gives "mm/s" and AccelerationX
        // gives "mm/s²". PoissonsRatio, RValue, the segment indices and FrameId return an empty
        // string, while InputValue and CustomValue return "?". Any member not named in an arm, and
        // any number cast to the enum that matches no member, reaches the last arm and throws
        // ArgumentOutOfRangeException. A new enum member therefore needs an arm before this method
        // accepts it.
        return valueType switch
        {
            ComputedValueType.Length or ComputedValueType.Length2X or ComputedValueType.DeltaLength
                or ComputedValueType.DeltaLength2X or ComputedValueType.Deflection or ComputedValueType.MinDeflection
                or ComputedValueType.MinAbsDeflection or ComputedValueType.MaxDeflection
                or ComputedValueType.MaxAbsDeflection or ComputedValueType.AverageDeflection
                or ComputedValueType.DeltaMaxDeflection or ComputedValueType.Sway or ComputedValueType.MinSway
                or ComputedValueType.MinAbsSway or ComputedValueType.MaxSway or ComputedValueType.MaxAbsSway
                or ComputedValueType.AverageSway or ComputedValueType.AverageLength
                or ComputedValueType.AverageLength2X or ComputedValueType.MinDeltaLength
                or ComputedValueType.MaxDeltaLength or ComputedValueType.AverageDeltaLength
                or ComputedValueType.AverageDeltaLength2X or ComputedValueType.DeltaLengthX
                or ComputedValueType.DeltaLengthY or ComputedValueType.DeltaLengthZ
                or ComputedValueType.DeltaLengthRho or ComputedValueType.PositionX or ComputedValueType.PositionY
                or ComputedValueType.PositionZ or ComputedValueType.PositionDeltaXY
                or ComputedValueType.PositionDeltaXYZ or ComputedValueType.PositionDeltaX
                or ComputedValueType.PositionDeltaY or ComputedValueType.PositionDeltaZ
                or ComputedValueType.PositionRho or ComputedValueType.PositionDeltaRho
                or ComputedValueType.MinWidth or ComputedValueType.MaxWidth
                or ComputedValueType.MinDeltaWidth or ComputedValueType.MaxDeltaWidth
                or ComputedValueType.AverageWidth or ComputedValueType.AverageDeltaWidth
                or ComputedValueType.MinWidthPrecisionNormal or ComputedValueType.MinWidthPrecisionEuclidean
                or ComputedValueType.AreaMinDeltaX or ComputedValueType.AreaMaxDeltaX
                or ComputedValueType.AreaAvgDeltaX or ComputedValueType.AreaMinDeltaY
                or ComputedValueType.AreaMaxDeltaY or ComputedValueType.AreaAvgDeltaY
                or ComputedValueType.AreaMinDeltaZ or ComputedValueType.AreaMaxDeltaZ
                or ComputedValueType.AreaAvgDeltaZ or ComputedValueType.AreaMinDeltaXY
                or ComputedValueType.AreaMaxDeltaXY or ComputedValueType.AreaAvgDeltaXY
                or ComputedValueType.AreaMinDeltaXYZ or ComputedValueType.AreaMaxDeltaXYZ
                or ComputedValueType.AreaAvgDeltaXYZ or ComputedValueType.AreaMinDeltaRho
                or ComputedValueType.AreaMaxDeltaRho or ComputedValueType.AreaAvgDeltaRho or ComputedValueType.CrackLength
                => lengthUnitName ?? throw new ArgumentNullException(nameof(lengthUnitName),
                    $"When using {nameof(lengthUnitName)}, length unit must be specified."),
            ComputedValueType.StrainPercent
                or ComputedValueType.StrainPercent2X
                or ComputedValueType.TrueStrainPercent
                or ComputedValueType.TrueStrainPercent2X
                or ComputedValueType.MinStrainPercent
                or ComputedValueType.MaxStrainPercent
                or ComputedValueType.AverageStrainPercent
                or ComputedValueType.AverageStrainPercent2X
                or ComputedValueType.AverageTrueStrainPercent
                or ComputedValueType.AverageTrueStrainPercent2X
                or ComputedValueType.MinTransStrainPercent
                or ComputedValueType.MaxTransStrainPercent
                or ComputedValueType.AverageTransStrainPercent
                or ComputedValueType.ShearStrainPercent
                or ComputedValueType.AreaMinE1Percent
                or ComputedValueType.AreaMaxE1Percent
                or ComputedValueType.AreaAvgE1Percent
                or ComputedValueType.AreaMinE2Percent
                or ComputedValueType.AreaMaxE2Percent
                or ComputedValueType.AreaAvgE2Percent
                or ComputedValueType.AreaMinExPercent
                or ComputedValueType.AreaMaxExPercent
                or ComputedValueType.AreaAvgExPercent
                or ComputedValueType.AreaMinEyPercent
                or ComputedValueType.AreaMaxEyPercent
                or ComputedValueType.AreaAvgEyPercent
                or ComputedValueType.AreaMinExyPercent
                or ComputedValueType.AreaMaxExyPercent
                or ComputedValueType.AreaAvgExyPercent
                => "%",
            ComputedValueType.DeltaLengthPhi or ComputedValueType.PositionPhi or ComputedValueType.PositionDeltaPhi
                or ComputedValueType.TwistDegrees or ComputedValueType.CcwAngleDegreesXY
                or ComputedValueType.CcwAngleDegreesXZ or ComputedValueType.CcwAngleDegreesYZ
                or ComputedValueType.DeltaCcwAngleDegreesXY or ComputedValueType.DeltaCcwAngleDegreesXZ
                or ComputedValueType.DeltaCcwAngleDegreesYZ
                or ComputedValueType.AreaMinDeltaPhi or ComputedValueType.AreaMaxDeltaPhi
                or ComputedValueType.AreaAvgDeltaPhi => "°",
            ComputedValueType.PoissonsRatio or ComputedValueType.RValue or ComputedValueType.ActiveSegmentIndex
                or ComputedValueType.ActiveSegmentIndex2X or ComputedValueType.FrameId => "",
            ComputedValueType.Velocity or ComputedValueType.VelocityX or ComputedValueType.VelocityY
                or ComputedValueType.VelocityZ or ComputedValueType.VelocityLength
                or ComputedValueType.VelocityLengthX or ComputedValueType.VelocityLengthY
                or ComputedValueType.VelocityLengthZ => lengthUnitName != null
                ? $"{lengthUnitName}/s"
                : throw new ArgumentNullException(nameof(lengthUnitName),
                    $"When using {nameof(lengthUnitName)}, length unit must be specified."),
            ComputedValueType.Acceleration or ComputedValueType.AccelerationX or ComputedValueType.AccelerationY
                or ComputedValueType.AccelerationZ or ComputedValueType.AccelerationLength
                or ComputedValueType.AccelerationLengthX or ComputedValueType.AccelerationLengthY
                or ComputedValueType.AccelerationLengthZ => lengthUnitName != null
                ? $"{lengthUnitName}/s²"
                : throw new ArgumentNullException(nameof(lengthUnitName),
                    $"When using {nameof(lengthUnitName)}, length unit must be specified."),
            ComputedValueType.FrequencyHz or ComputedValueType.FrequencyHzX or ComputedValueType.FrequencyHzY
                or ComputedValueType.FrequencyHzZ => "Hz",
            ComputedValueType.AbsoluteFrameTimeStampSeconds or ComputedValueType.RelativeFrameTimeStampSeconds => "s",
            ComputedValueType.InputValue or ComputedValueType.CustomValue => "?",
            _ => throw new ArgumentOutOfRangeException(nameof(valueType), valueType,
                $"ValueType {valueType} does not have a mapping to string.")
        };
    }

    /// <summary>
    /// Returns true if <paramref name="type"/> is a per-axis <see cref="ComputedValueType"/> that is computed from a spectrum.
    /// </summary>
    /// <param name="type"><see cref="ComputedValueType"/> to check.</param>
    /// <returns>True if spectrum value.</returns>
    public static bool IsSpectrumValue(this ComputedValueType type)
    {
        // Only the three per-axis frequency types match. Plain FrequencyHz does not, and that is
        // the only difference from IsFrequencyValue. For example, FrequencyHzY returns true both
        // here and in IsFrequencyValue, while FrequencyHz returns false here and true there.
        return type is ComputedValueType.FrequencyHzX or ComputedValueType.FrequencyHzY
            or ComputedValueType.FrequencyHzZ;
    }

    /// <summary>
    /// Returns true if <paramref name="type"/> is a <see cref="ComputedValueType"/> that is computed from a spectrum.
    /// </summary>
    /// <param name="type"><see cref="ComputedValueType"/> to check.</param>
    /// <returns>True if frequency/spectrum value.</returns>
    public static bool IsFrequencyValue(this ComputedValueType type)
    {
        // Matches exactly the four types that GetUnitName maps to "Hz". The two stay in step only
        // while a new frequency type is added to both places. Compared with IsSpectrumValue,
        // FrequencyHz is the one extra type.
        return type is ComputedValueType.FrequencyHz or ComputedValueType.FrequencyHzX or ComputedValueType.FrequencyHzY
            or ComputedValueType.FrequencyHzZ;
    }

    /// <summary>
    /// Returns true if <paramref name="type"/> is a strain value computed from two points defining a spatial segment.
    /// </summary>
    /// <param name="type"><see cref="ComputedValueType"/> to check.</param>
    /// <returns>True if strain value.</returns>
    public static bool IsStrainValue(this ComputedValueType type)
    {
        // The set tested here is the same twenty-nine types that GetUnitName maps to "%". That
        // includes the 2X variants, ShearStrainPercent, and all fifteen Area E1, E2, Ex, Ey and
        // Exy types. Adding a percent type to only one of the two places makes them disagree.
        // Length and angle types, PoissonsRatio and RValue return false.
        return type is ComputedValueType.StrainPercent or ComputedValueType.TrueStrainPercent
            or ComputedValueType.MinStrainPercent or ComputedValueType.MaxStrainPercent
            or ComputedValueType.AverageStrainPercent or ComputedValueType.AverageTrueStrainPercent
            or ComputedValueType.MinTransStrainPercent or ComputedValueType.MaxTransStrainPercent
            or ComputedValueType.AverageTransStrainPercent
            or ComputedValueType.AreaMinE1Percent or ComputedValueType.AreaAvgE1Percent
            or ComputedValueType.AreaMaxE1Percent
            or ComputedValueType.AreaMinE2Percent or ComputedValueType.AreaAvgE2Percent
            or ComputedValueType.AreaMaxE2Percent
            or ComputedValueType.AreaMinExPercent or ComputedValueType.AreaAvgExPercent
            or ComputedValueType.AreaMaxExPercent
            or ComputedValueType.AreaMinEyPercent or ComputedValueType.AreaAvgEyPercent
            or ComputedValueType.AreaMaxEyPercent
            or ComputedValueType.AreaMinExyPercent or ComputedValueType.AreaAvgExyPercent
            or ComputedValueType.AreaMaxExyPercent or ComputedValueType.StrainPercent2X
            or ComputedValueType.TrueStrainPercent2X
            or ComputedValueType.AverageStrainPercent2X or ComputedValueType.AverageTrueStrainPercent2X
            or ComputedValueType.ShearStrainPercent;
    }

    /// <summary>
    /// True for types marked obsolete, which are no longer offered or computed.
    /// </summary>
    public static bool IsObsolete(this ComputedValueType type)
    {
        // ToString gives the member name, GetField finds the public static field that C# declares
        // for that enum member, and IsDefined checks that field for ObsoleteAttribute. A value
        // that matches no member turns into its number instead, so GetField returns null. The
        // null-conditional and the comparison with true then give false rather than an exception.
        // Reflection runs on every call, so checking many values in a loop pays that cost each
        // time.
        return typeof(ComputedValueType).GetField(type.ToString())?.IsDefined(typeof(ObsoleteAttribute), false) == true;
    }
}
