/*
 * Configures the PixConnect text protocol: ASCII text, lines ending in a carriage return, and the
 * WaitForCommandReply response behavior, with message types resolved by PixConnectMessageMapper.
 * Serial ports are set to 9600 baud, 8 data bits, no parity, no handshake and one stop bit.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PixConnect
{
    public class PixConnectConfiguration : TextProtocolConfiguration
    {
        public override IReadOnlyMessageTypeResolver MessageResolver { get; } = PixConnectMessageMapper.CreateMessageResolver();

        public PixConnectConfiguration()
            :base(Encoding.ASCII, Messaging.Common.CommunicationResponseBehaviors.WaitForCommandReply, true, TextMessageDelimiter.CarriageReturn)
        {
        }

        public override void UpdateComOptions(SerialPortOptions comOptions)
        {
            if (comOptions == null) throw new ArgumentNullException(nameof(comOptions));

            comOptions.BaudRate = 9600;
            comOptions.DataBits = 8;
            comOptions.Parity = Parity.None;
            comOptions.Handshake = Handshake.None;
            comOptions.StopBits = StopBits.One;
        }
    }
}
