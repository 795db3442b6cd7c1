/*
 * Parameterless version query; it serializes as its bare name and expects a DorriRoVersionMessage
 * reply.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    public class DynaBridgeGetVersion : IXSightMessage<DorriRoVersionMessage>
    {
        internal const string MessageName = "VER";

        string IXSightMessage.ToSerializedString()
        {
            return MessageName;
        }
    }
}
