/*
 * Base for binary protocol settings; it passes true where text configurations pass false.
 */
using Utility.Messaging.Common;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Serializers
{
    public abstract class BinaryProtocolConfiguration : ProtocolConfiguration
	{
        protected BinaryProtocolConfiguration(CommunicationResponseBehaviors behaviors)
            : base(true, behaviors)
        {

        }
	}
}
