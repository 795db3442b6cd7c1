/*
 * Configures a text protocol for JSON messages with the fully checked API response behavior and a
 * UTF8Encoding created without arguments, which emits no byte order mark. The message resolver
 * comes from the caller and must not be null.
 */
using System;
using System.Text;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.JsonApi
{
    public class TextJsonConfiguration : TextProtocolConfiguration
    {
        public override IReadOnlyMessageTypeResolver MessageResolver { get; }

        public TextJsonConfiguration(IReadOnlyMessageTypeResolver apiMessageResolver)
            : base(
                new UTF8Encoding(),
                CommunicationResponseBehaviors.FullyCheckedApi)
        {
            MessageResolver = apiMessageResolver ?? throw new ArgumentNullException(nameof(apiMessageResolver));
        }
    }
}
