/*
 * Defines the device-information query, a bare name with no parameters, and its reply. The reply
 * keeps no data: FromResponse only checks that the response begins with the fixed prefix and
 * throws ArgumentException otherwise. Serializing the reply yields just that prefix, so any text
 * after it is dropped.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using System;

    public class DynaBridgeGetDeviceInfo : IXSightMessage<DynaBridgeDeviceInfoMessage>
    {
        internal const string MessageName = "DEV";

        string IXSightMessage.ToSerializedString()
        {
            return MessageName;
        }
    }

    public class DynaBridgeDeviceInfoMessage : IXSightMessage
    {
        internal const string MessagePrefix = "DORRIRO DynaBridge";

        private DynaBridgeDeviceInfoMessage()
        {
        }

        internal static DynaBridgeDeviceInfoMessage FromResponse(string response)
        {
            if (!response.StartsWith(MessagePrefix))
            {
                throw new ArgumentException($"Response '{response}' does not match expected format.");
            }

            return new DynaBridgeDeviceInfoMessage();
        }

        string IXSightMessage.ToSerializedString()
        {
            return MessagePrefix;
        }
    }
}
