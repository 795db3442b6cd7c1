/*
 * Base for the protocol settings a serializer exposes: whether the wire format is binary, which
 * reply checks the client applies, and the resolver that maps message names to types, which
 * subclasses must supply.
 */
using JetBrains.Annotations;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serial;

namespace Utility.Messaging.Common
{
    [PublicAPI]
    public abstract class ProtocolConfiguration
    {
        [NotNull]
        public abstract IReadOnlyMessageTypeResolver MessageResolver { get; }

        public bool IsBinary { get; }

        public CommunicationResponseBehaviors ResponseBehaviors { get; }

        protected ProtocolConfiguration(bool isBinary, CommunicationResponseBehaviors responseBehaviors)
        {
            IsBinary = isBinary;
            ResponseBehaviors = responseBehaviors;
        }

        /// <summary>
        /// Overwrites the given serial options with 115200 baud, 8 data bits, no parity, no
        /// handshake and one stop bit; subclasses may override this.
        /// </summary>
        public virtual void UpdateComOptions(SerialPortOptions comOptions)
        {
            if (comOptions == null)
                throw new System.ArgumentNullException(nameof(comOptions));
            comOptions.BaudRate = 115200;
            comOptions.DataBits = 8;
            comOptions.Parity = Parity.None;
            comOptions.Handshake = Handshake.None;
            comOptions.StopBits = StopBits.One;
        }
    }
}
