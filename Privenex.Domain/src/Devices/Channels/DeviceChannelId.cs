using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Privenex.Domain.Devices.Channels
{
    /// <summary>
    /// Identifies an input or output device channel uniquely.
    /// </summary>
    [ImmutableObject(true)]
    [DataContract(Namespace = "")]
    public class DeviceChannelId : IEquatable<DeviceChannelId>
    {
        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        [DataMember(Name = nameof(DeviceName), IsRequired = true)]
        public string DeviceName { get; private set; }

        /// <summary>
        /// Gets the name of the channel.
        /// </summary>
        /// <value>
        /// The name of the channel.
        /// </value>
        [DataMember(Name = nameof(ChannelName), IsRequired = true)]
        public string ChannelName { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceChannelId"/> class.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="channelName">Name of the channel.</param>
        /// <exception cref="ArgumentNullException">deviceName or channelName</exception>
        public DeviceChannelId(string deviceName, string channelName)
        {
            // Both parts are required so equality, hashing and ToString never meet a null name.
            DeviceName = deviceName ?? throw new ArgumentNullException(nameof(deviceName));
            ChannelName = channelName ?? throw new ArgumentNullException(nameof(channelName));
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // The underscore join is not reversible when a name itself contains an underscore,
            // e.g. "a_b"+"c" and "a"+"b_c" both give "a_b_c".
            return DeviceName + "_" + ChannelName;
        }

        /// <inheritdoc />
        public bool Equals(DeviceChannelId other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Comparison is ordinal and case-sensitive, matching the hash below.
            return string.Equals(DeviceName, other.DeviceName) && string.Equals(ChannelName, other.ChannelName);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type match keeps equality symmetric between this class and any subclass.
            return obj.GetType() == GetType() && Equals((DeviceChannelId)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode - no need, there is no assigment logic.
            unchecked
            {
                // The 397 multiplier mixes the two hashes so swapped device and channel names
                // usually hash differently.
                return (DeviceName.GetHashCode() * 397) ^ ChannelName.GetHashCode();
            }
            // ReSharper restore NonReadonlyMemberInGetHashCode
        }

        /// <inheritdoc />
        public static bool operator ==(DeviceChannelId left, DeviceChannelId right)
        {
            // The static object.Equals handles null on either side before calling the override.
            return Equals(left, right);
        }

        /// <inheritdoc />
        public static bool operator !=(DeviceChannelId left, DeviceChannelId right)
        {
            return !Equals(left, right);
        }
    }
}
