/*
 * Parameterless reset command with no reply payload (Unit); it serializes as its bare name.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using MediatR;

    public class DynaBridgeResetDevice : IXSightMessage<Unit>
    {
        internal const string MessageName = "RST";

        string IXSightMessage.ToSerializedString()
        {
            return MessageName;
        }
    }
}
