/*
 * Maps a bare PulseGen command name, "DEV", "VER" or "RST", to a new request message. Any other
 * name returns null, so the mapper can try its other command parsers.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    internal class PulseGenCommandFactory : IXSightCommonCommandFactory
    {
        IXSightMessage IXSightCommonCommandFactory.Create(string messageName)
        {
            return messageName switch
            {
                PulseGenGetDeviceInfo.MessageName => new PulseGenGetDeviceInfo(),
                PulseGenGetVersion.MessageName => new PulseGenGetVersion(),
                PulseGenResetDevice.MessageName => new PulseGenResetDevice(),
                _ => null
            };
        }
    }
}
