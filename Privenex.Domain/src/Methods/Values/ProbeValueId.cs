using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using GalriNor.Types;

namespace Privenex.Domain.Methods.Values;

/// <summary>
/// POCO identifying any <see cref="ComputedValue"/> with precise configuration, immutable.
///
/// Note that it is NOT thread safe (enforced externally).
/// </summary>
[ImmutableObject(true)]
[DataContract(Namespace = "", Name = "ProbeValueId")]
public class ProbeValueId : IEquatable<ProbeValueId>
{
    /// <summary>
    /// Input probe IDs have the form "device / channel". Both parts are split on this exact string,
    /// including its spaces.
    /// </summary>
    private const string InputDeviceChannelSeparator = " / ";

    public static readonly ProbeValueId FrameId = new("Frame ID", ComputedValueType.FrameId);

    public static readonly ProbeValueId AbsoluteTimeStampSeconds =
        new("TimeStamp abs.", ComputedValueType.AbsoluteFrameTimeStampSeconds);

    public static readonly ProbeValueId RelativeTimeStampSeconds =
        new("TimeStamp rel.", ComputedValueType.RelativeFrameTimeStampSeconds);

    /// <summary>
    /// Set of both PID and export name, based on probe configurations.
    /// Not necessarily filled with the correct format for that probe - expects formatting on outputs.
    ///
    /// In the case of value being input device, it expects specific format for <see cref="ProbeId"/>:
    /// "... <see cref="InputDeviceChannelSeparator"/> ..." to get the device and channel names. Both unstripped.
    /// </summary>
    [DataMember(IsRequired = true, Name = "ProbeName")]
    public string ProbeId { get; private set; }

    [DataMember(IsRequired = true, Name = "ValueType")]
    public ComputedValueType ValueType { get; private set; }

    /// <summary>
    /// Special probes are frame info, input channels and custom scripts, not measured probe values.
    /// </summary>
    public bool IsSpecial => IsFrameInfo || IsInput || IsCustomValue;

    /// <remarks>
    /// Frame ID and absolute and relative timestamps.
    /// </remarks>
    public bool IsFrameInfo =>
        ValueType is ComputedValueType.FrameId or ComputedValueType.AbsoluteFrameTimeStampSeconds
            or ComputedValueType.RelativeFrameTimeStampSeconds;

    /// <remarks>
    /// Input devices such as stations and microphone.
    /// </remarks>
    public bool IsInput => ValueType == ComputedValueType.InputValue;

    /// <summary>
    /// For custom values, ProbeId holds the script name (see CreateForCustomValue).
    /// </summary>
    public bool IsCustomValue => ValueType == ComputedValueType.CustomValue;

    /// <summary>
    /// Gets device name from <see cref="ProbeId"/>, if this probe is an <see cref="IsInput"/> probe.
    /// </summary>
    public string? InputDeviceName => this.IsInput
        ? ProbeId.Split(new[] { InputDeviceChannelSeparator }, StringSplitOptions.None)[0]
        : null;

    /// <summary>
    /// Gets channel name from <see cref="ProbeId"/>, if this probe is an <see cref="IsInput"/> probe.
    /// </summary>
    public string? InputChannelName => IsInput
        ? ProbeId.Split(new[] { InputDeviceChannelSeparator }, StringSplitOptions.None)[1]
        : null;

    /// <summary>
    /// The constructor only checks that an input probe name contains the separator. Names created
    /// here with extra separators still construct, and then InputChannelName returns only the
    /// second segment.
    /// </summary>
    public ProbeValueId(string probeName, ComputedValueType valueType)
    {
        if (valueType == ComputedValueType.InputValue && !probeName.Contains(InputDeviceChannelSeparator))
        {
            throw new ArgumentException($"Input value types must use a device {InputDeviceChannelSeparator} channel format.",
                nameof(probeName));
        }

        ProbeId = probeName;
        ValueType = valueType;
    }

    /// <summary>
    /// Rejecting the separator in either part keeps the device/channel split unambiguous. For
    /// example, "Station" and "Load" give "Station / Load".
    /// </summary>
    public static ProbeValueId CreateForInput(string deviceName, string channelName)
    {
        if (deviceName.Contains(InputDeviceChannelSeparator))
        {
            throw new ArgumentException("Device name cannot contain the separator.", nameof(deviceName));
        }

        if (channelName.Contains(InputDeviceChannelSeparator))
        {
            throw new ArgumentException("Channel name cannot contain the separator.", nameof(channelName));
        }

        return new ProbeValueId(deviceName + InputDeviceChannelSeparator + channelName, ComputedValueType.InputValue);
    }

    public static ProbeValueId CreateForCustomValue(string scriptName)
    {
        return new ProbeValueId(scriptName, ComputedValueType.CustomValue);
    }

    /// <summary>
    /// Stringified for debugging.
    /// </summary>
    /// <returns>String containing config name and particular value type.</returns>
    public override string ToString()
    {
        return ProbeId + "_" + ValueType.ToString();
    }

    public bool Equals(ProbeValueId? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Equality is ordinal on ProbeId plus ValueType. GetHashCode combines the same two
        // members, so the ID can safely be used as a dictionary key.
        return string.Equals(ProbeId, other.ProbeId) && ValueType == other.ValueType;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // Exact type comparison keeps derived types from comparing equal to a base instance.
        return obj.GetType() == GetType() && Equals((ProbeValueId)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            return (ProbeId.GetHashCode() * 397) ^ (int)ValueType;
        }
    }

    public static bool operator ==(ProbeValueId? left, ProbeValueId? right)
    {
        // This routes through the static object.Equals, which handles nulls on both sides before
        // calling the override.
        return Equals(left, right);
    }

    public static bool operator !=(ProbeValueId? left, ProbeValueId? right)
    {
        return !Equals(left, right);
    }
}
