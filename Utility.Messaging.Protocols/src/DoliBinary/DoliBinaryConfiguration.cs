using System;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;
using Utility.Messaging.Serial;

namespace Utility.Messaging.Protocols.DoliBinary
{
    /// <summary>
    /// Encoder type.
    /// </summary>
    public enum DoliBinaryEncoderType
    {
        /// <summary>
        /// Sends only the 16-bit halves that changed since the previous packet.
        /// </summary>
        OnlyDiffValues,
        /// <summary>
        /// Sends every present channel on each packet, whether or not it changed.
        /// </summary>
        AllSpecifiedValues
    }

    /// <summary>
    /// Configuration for the DoliBinaryMessageSerializer that communicates with the Doli device over a serial port.
    /// </summary>
    public class DoliBinaryConfiguration : BinaryProtocolConfiguration
    {
        #region Public

        /// <summary>
        /// Encoder type.
        /// </summary>
        public DoliBinaryEncoderType EncoderType { get; }

        /// <summary>
        /// Value A is multiplied by this multiplier before being transferred to the device.
        /// </summary>
        public double MultiplierA { get; set; }

        /// <summary>
        /// Value B is multiplied by this multiplier before being transferred to the device.
        /// </summary>
        public double MultiplierB { get; set; }

        /// <summary>
        /// Value C is multiplied by this multiplier before being transferred to the device.
        /// </summary>
        public double MultiplierC { get; set; }

        /// <summary>
        /// Value D is multiplied by this multiplier before being transferred to the device.
        /// </summary>
        public double MultiplierD { get; set; }

        /// <summary>
        /// Resolves messages known by the Doli binary serializer.
        /// </summary>
        public override IReadOnlyMessageTypeResolver MessageResolver { get; } = DoliBinaryMessageSerializer.CreateMessageResolver();

        /// <summary>
        /// Creates a new configuration for the Doli binary serializer.
        /// </summary>
        /// <param name="encoderType">The type of encoding to use. Ensure this is supported by the firmware.</param>
        /// <param name="multiplier">The multiplier to convert from double to int that is used by the device.</param>
        public DoliBinaryConfiguration(DoliBinaryEncoderType encoderType, double multiplier = 1000)
            : base(CommunicationResponseBehaviors.None)
        {
            EncoderType = encoderType;
            // The default of 1000 keeps three decimal places once the value is rounded to an int.
            SetAllMultipliers(multiplier);
        }

        /// <summary>
        /// Sets the same multiplier to each of the four values.
        /// </summary>
        /// <param name="multiplier">Multiplier value.</param>
        public void SetAllMultipliers(double multiplier)
        {
            MultiplierA = multiplier;
            MultiplierB = multiplier;
            MultiplierC = multiplier;
            MultiplierD = multiplier;
        }

        #endregion
        #region Internal

        /// <summary>
        /// Returns all four multipliers in an array.
        /// </summary>
        internal double[] MultipliersToArray()
        {
            // The order A, B, C, D must match ValuesToArray so that each multiplier scales its own
            // channel.
            return new [] { MultiplierA, MultiplierB, MultiplierC, MultiplierD };
        }

        /// <summary>
        /// Updates the COM options based on this configuration by setting values that are valid for the serializer.
        /// </summary>
        /// <param name="comOptions">COM options to update.</param>
        public override void UpdateComOptions(SerialPortOptions comOptions)
        {
            if (comOptions == null) throw new ArgumentNullException(nameof(comOptions));

            // These line settings overwrite whatever the caller set, so the port always matches
            // the device link settings.
            comOptions.BaudRate = 115200;
            comOptions.DataBits = 8;
            comOptions.Parity = Parity.None;
            comOptions.Handshake = Handshake.None;
            comOptions.StopBits = StopBits.One;
        }

        #endregion
    }
}
