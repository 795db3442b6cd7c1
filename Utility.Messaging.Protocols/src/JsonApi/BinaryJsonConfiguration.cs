/*
 * Configures a binary protocol for JSON-based messages with the fully checked API response
 * behavior. The message resolver is supplied by the caller and must not be null.
 */
using System;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.JsonApi
{
    public class BinaryJsonConfiguration : BinaryProtocolConfiguration
    {
        public override IReadOnlyMessageTypeResolver MessageResolver { get; }

        public BinaryJsonConfiguration(IReadOnlyMessageTypeResolver apiMessageResolver)
            : base(CommunicationResponseBehaviors.FullyCheckedApi)
        {

            MessageResolver = apiMessageResolver ?? throw new ArgumentNullException(nameof(apiMessageResolver));
        }
    }
}
