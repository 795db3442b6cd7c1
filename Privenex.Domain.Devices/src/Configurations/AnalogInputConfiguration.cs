/*
 * Defines the serializable settings shared by analog input devices and the settings for each
 * channel. A device has an active flag, an optional device id and sixteen channel slots. Slots 0–3
 * must be present in stored data, while slots 4–15 may be missing. After deserialization, any
 * optional slot that is still null gets a fresh default channel, so every slot holds an object.
 * GetChannels then returns all sixteen slots as one array, where the index is the channel number.
 */
using System;
using System.Runtime.Serialization;
using Privenex.Domain.Common;
using MccDaq;
using Range = MccDaq.Range;

namespace Privenex.Domain.Devices.Configurations
{
    /// <summary>
    /// Deserialization through this abstract base needs the concrete types listed here. The two
    /// registered subclasses can be read back when the declared type is this class. Any other
    /// subclass would also have to be added here.
    /// </summary>
    [DataContractAttribute(Name = "AnalogInputConfiguration", Namespace = "")]
    [KnownType(typeof(AdvantechInputConfiguration))]
    [KnownType(typeof(MccInputConfiguration))]
    public abstract class AnalogInputConfiguration : IInputConfiguration
    {
        /// <summary>
        /// Each subclass supplies its own fixed Id. The property has no DataMember attribute, so it
        /// is never written to stored data.
        /// </summary>
        public abstract string Id { get; }
        
        /// <summary>
        /// This flag has no DataMember attribute, so the serializer neither writes nor restores it.
        /// After deserialization it is false, whatever it was when the object was saved.
        /// </summary>
        public bool PreventSerialization { get; set; }

        /// <summary>
        /// Information if device is active
        /// </summary>
        [DataMember(Name = "IsActive")]
        public bool IsActive { get; set; }
        
        /// <summary>
        /// Displayed periferie
        /// </summary>
        [DataMember(Name = "DeviceId", IsRequired = true)]
        public int? DeviceId { get; set; }

        /// <summary>
        /// First analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel0Config", IsRequired = true)]
        public AnalogInputChannelConfiguration Channel0Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Second analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel1Config", IsRequired = true)]
        public AnalogInputChannelConfiguration Channel1Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Third analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel2Config", IsRequired = true)]
        public AnalogInputChannelConfiguration Channel2Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Fourth analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel3Config", IsRequired = true)]
        public AnalogInputChannelConfiguration Channel3Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Fifth analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel4Config", IsRequired = false)]
        public AnalogInputChannelConfiguration Channel4Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Sixth analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel5Config", IsRequired = false)]
        public AnalogInputChannelConfiguration Channel5Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Seventh analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel6Config", IsRequired = false)]
        public AnalogInputChannelConfiguration Channel6Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Eighth analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel7Config", IsRequired = false)]
        public AnalogInputChannelConfiguration Channel7Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Nineth analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel8Config", IsRequired = false)]
        public AnalogInputChannelConfiguration Channel8Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Tenth analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel9Config", IsRequired = false)]
        public AnalogInputChannelConfiguration Channel9Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Eleventh analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel10Config", IsRequired = false)]
        public AnalogInputChannelConfiguration Channel10Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Twelfth analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel11Config", IsRequired = false)]
        public AnalogInputChannelConfiguration Channel11Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Thirteenth analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel12Config", IsRequired = false)]
        public AnalogInputChannelConfiguration Channel12Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Fourteenth analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel13Config", IsRequired = false)]
        public AnalogInputChannelConfiguration Channel13Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Fifteenth analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel14Config", IsRequired = false)]
        public AnalogInputChannelConfiguration Channel14Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Sixteenth analog channel configuration
        /// </summary>
        [DataMember(Name = "Channel15Config", IsRequired = false)]
        public AnalogInputChannelConfiguration Channel15Config { get; protected set; } = new AnalogInputChannelConfiguration();

        /// <summary>
        /// Builds a new array on each call, with the sixteen slots in channel order. Changing an
        /// element changes the configuration's own channel object. Replacing an array element does
        /// not change the configuration. After deserialization the array has no nulls in slots
        /// 4–15.
        /// </summary>
        public AnalogInputChannelConfiguration[] GetChannels() =>
        [
            this.Channel0Config,
            this.Channel1Config,
            this.Channel2Config,
            this.Channel3Config,
            this.Channel4Config,
            this.Channel5Config,
            this.Channel6Config,
            this.Channel7Config,
            this.Channel8Config,
            this.Channel9Config,
            this.Channel10Config,
            this.Channel11Config,
            this.Channel12Config,
            this.Channel13Config,
            this.Channel14Config,
            this.Channel15Config
        ];

        /// <summary>
        /// The serializer does not run the property initializers. Without this step, an optional
        /// channel that is missing from older or shorter data would stay null. Slots 0–3 are
        /// required, so data without them fails before this point, and they are not touched here.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // The ??= operator only replaces a null slot. A channel read from the data keeps its
            // stored range and bounds.
            Channel4Config ??= new AnalogInputChannelConfiguration();
            Channel5Config ??= new AnalogInputChannelConfiguration();
            Channel6Config ??= new AnalogInputChannelConfiguration();
            Channel7Config ??= new AnalogInputChannelConfiguration();
            Channel8Config ??= new AnalogInputChannelConfiguration();
            Channel9Config ??= new AnalogInputChannelConfiguration();
            Channel10Config ??= new AnalogInputChannelConfiguration();
            Channel11Config ??= new AnalogInputChannelConfiguration();
            Channel12Config ??= new AnalogInputChannelConfiguration();
            Channel13Config ??= new AnalogInputChannelConfiguration();
            Channel14Config ??= new AnalogInputChannelConfiguration();
            Channel15Config ??= new AnalogInputChannelConfiguration();
        }
    }

    /// <summary>
    /// Holds the settings for one channel. MinDigitalValue and MaxDigitalValue must be present in
    /// stored data. A channel created with new starts at -10 and 10. AnalogRange is optional: a
    /// null range is left out when writing, and it is null again after reading.
    /// </summary>
    [DataContractAttribute(Name = "AnalogInputChannelConfiguration", Namespace = "")]
    public class AnalogInputChannelConfiguration
    {
        /// <summary>
        /// Setup of working ranges to amplify encoder signal computing
        /// </summary>
        [DataMember(Name = "AnalogRange", EmitDefaultValue = false)]
        public Range? AnalogRange { get; set; }

        /// <summary>
        /// Minimum observed value for a channel.
        /// </summary>
        [DataMember(Name = "MinDigitalValue", IsRequired = true)]
        public double MinDigitalValue { get; set; } = -10;

        /// <summary>
        /// Maximum observed value for a channel.
        /// </summary>
        [DataMember(Name = "MaxDigitalValue", IsRequired = true)]
        public double MaxDigitalValue { get; set; } = 10;
    }
}
