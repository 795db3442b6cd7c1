/*
 * Recognizes replies by prefix, checking the device-info prefix first and then the version name
 * followed by a space. Anything else returns null, and a malformed device-info reply throws from
 * FromResponse.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using System;

    internal class DynaBridgeReplyFactory : IXSightCommonReplyFactory
    {
        IXSightMessage IXSightCommonReplyFactory.Create(string response)
        {
            if (response.StartsWith(DynaBridgeDeviceInfoMessage.MessagePrefix))
            {
                return DynaBridgeDeviceInfoMessage.FromResponse(response);
            }

            if (response.StartsWith(DynaBridgeGetVersion.MessageName + " "))
            {
                return DorriRoVersionMessage.FromResponse(response);
            }

            return null;
        }
    }
}
