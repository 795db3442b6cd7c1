/*
 * Describes the Cylalix binary protocol for the messaging layer. Its message type resolver comes
 * from the serializer's registrations, its base is built with no response behaviors, and it sets
 * serial ports to 115200 baud, 8 data bits, no parity, no handshake and one stop bit.
 */
using System;
using JetBrains.Annotations;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.CylalixBinary
{
    [PublicAPI]
    public class CylalixBinaryConfiguration : BinaryProtocolConfiguration
    {
        public override IReadOnlyMessageTypeResolver MessageResolver { get; } = CylalixBinaryMessageSerializer.CreateMessageResolver();

        public CylalixBinaryConfiguration()
            : base(Messaging.Common.CommunicationResponseBehaviors.None)
        {
        }

        public static void UpdateComOptions2(SerialPortOptions comOptions)
        {
            if (comOptions == null) throw new ArgumentNullException(nameof(comOptions));

            comOptions.BaudRate = 115200;
            comOptions.DataBits = 8;
            comOptions.Parity = Parity.None;
            comOptions.Handshake = Handshake.None;
            comOptions.StopBits = StopBits.One;
        }

        public override void UpdateComOptions(SerialPortOptions comOptions)
        {
            // Delegates to the static setter, so both entry points apply the same serial settings.
            UpdateComOptions2(comOptions);
        }
    }

}
