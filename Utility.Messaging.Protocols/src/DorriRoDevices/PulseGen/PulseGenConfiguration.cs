/*
 * Adds PulseGen parsing to the DorriRo configuration: the message resolver comes from the PulseGen
 * mapper, and multi-parameter commands are split on '|'.
 */
using System.Linq;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <inheritdoc />
    public class PulseGenConfiguration : DorriRoConfiguration
    {
        /// <inheritdoc />
        public override IReadOnlyMessageTypeResolver MessageResolver => PulseGenMessageMapper.CreateMessageResolver();

        internal static (string Name, System.Collections.Generic.IReadOnlyList<int> Parameter)? ParseCommandMultiParameter(string message)
        {
            var returnValue = CommandNameAndParameters(message);
            if (returnValue?.Item2 is null)
            {
                return null;
            }

            // For example, "POS 5|0|12" gives ("POS", [5, 0, 12]). An empty or non-integer piece,
            // as in "5||2", throws a Nok CommunicationException.
            var values = returnValue.Value.Item2.Split('|').Select(DorriRoIntCodec.Decode).ToArray();

            return (returnValue.Value.Item1, values);
        }
    }
}
