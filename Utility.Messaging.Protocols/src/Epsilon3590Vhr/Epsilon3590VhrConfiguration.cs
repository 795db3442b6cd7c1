using System;
using System.Text;
using JetBrains.Annotations;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.Epsilon3590Vhr
{
    /// <summary>
    /// The class holds all configuration that can affect serialization and deserialization of messages,
    /// including serial or network port default values.
    /// </summary>
    public class Epsilon3590VhrConfiguration : TextProtocolConfiguration
    {
        /// <summary>
        /// Constructs the class initialized to default settings.
        /// </summary>
        public Epsilon3590VhrConfiguration() : base(
            Encoding.ASCII, 
            CommunicationResponseBehaviors.None, 
            true,
            TextMessageDelimiter.CarriageReturn)
        {
        }

        /// <summary>
        /// Resolver for message types - maps the .NET classes to their networking protocol representation
        /// and vice versa. It is used to detect received message type and to select appropriate mapper and serializer.
        /// It is also used to determine correct message type when sending the message.
        /// </summary>
        [NotNull]
        public override IReadOnlyMessageTypeResolver MessageResolver { get; } = Epsilon3590VhrMessageMapper.CreateMessageResolver();

        /// <summary>
        /// Overridable method that adds or changes COM port settings
        /// </summary>
        /// <param name="comOptions">COM port settings to update</param>
        public override void UpdateComOptions(SerialPortOptions comOptions)
        {
            if (comOptions == null)
            {
                throw new ArgumentNullException(nameof(comOptions));
            }

            // These settings overwrite whatever the caller put in the options; the device is fixed
            // at 9600 baud with 8 data bits, no parity, one stop bit and no handshake.
            comOptions.BaudRate = 9600;
            comOptions.DataBits = 8;
            comOptions.Parity = Parity.None;
            comOptions.Handshake = Handshake.None;
            comOptions.StopBits = StopBits.One;
        }
    }
}
