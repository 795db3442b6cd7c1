/*
 * Configures a text protocol that uses ASCII encoding and holds the output flags the mapper reads
 * when it formats value messages. Each instance gets its own message-type resolver from the
 * mapper's factory. The serial line is always set to 115200 baud, 8 data bits, no parity, no
 * handshake and one stop bit.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;
using Utility.Messaging.Serial;

namespace Utility.Messaging.Protocols.HpVideo
{
    public class HpVideoConfiguration : TextProtocolConfiguration
    {
        public HpVideoOutputFlags OutputFlags { get; set; }

        public override IReadOnlyMessageTypeResolver MessageResolver { get; } = HpVideoMessageMapper.CreateMessageResolver();

        public HpVideoConfiguration(HpVideoOutputFlags flags)
            : base(Encoding.ASCII)
        {
            OutputFlags = flags;
        }

        /// <summary>
        /// Casts every value of the one-character name enum to its char, so each enum value must be
        /// the character code of its command.
        /// </summary>
        internal static IEnumerable<char> KnownOneCharMessages =>
            ((HpVideoOneCharMessageName[])Enum.GetValues(typeof(HpVideoOneCharMessageName)))
            .Select(en => (char)en);

        /// <summary>
        /// Overwrites these five fields in place on the caller's options object; any other fields
        /// keep their existing values.
        /// </summary>
        public override void UpdateComOptions(SerialPortOptions comOptions)
        {
            if (comOptions == null) throw new ArgumentNullException(nameof(comOptions));

            comOptions.BaudRate = 115200;
            comOptions.DataBits = 8;
            comOptions.Parity = Parity.None;
            comOptions.Handshake = Handshake.None;
            comOptions.StopBits = StopBits.One;
        }
    }
}
