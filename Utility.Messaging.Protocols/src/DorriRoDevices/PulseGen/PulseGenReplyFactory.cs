/*
 * Recognises PulseGen reply lines by prefix; a line with neither prefix returns null, so the
 * mapper moves on.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    internal class PulseGenReplyFactory : IXSightCommonReplyFactory
    {
        IXSightMessage IXSightCommonReplyFactory.Create(string response)
        {
            // A prefix match commits to that parser, so a malformed line throws ArgumentException
            // instead of returning null.
            if (response.StartsWith(PulseGenDeviceInfoMessage.MessagePrefix))
            {
                return PulseGenDeviceInfoMessage.FromResponse(response);
            }

            if (response.StartsWith(DorriRoVersionMessage.MessagePrefix))
            {
                return DorriRoVersionMessage.FromResponse(response);
            }

            return null;
        }
    }
}
