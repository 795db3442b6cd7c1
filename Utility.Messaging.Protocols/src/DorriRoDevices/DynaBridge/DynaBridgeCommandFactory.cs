/*
 * Maps a bare command name to a new, parameterless DynaBridge message; three names are recognized,
 * and any other name yields null.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    internal class DynaBridgeCommandFactory : IXSightCommonCommandFactory
    {
        IXSightMessage IXSightCommonCommandFactory.Create(string messageName)
        {
            switch (messageName)
            {
                case DynaBridgeGetDeviceInfo.MessageName:
                    return new DynaBridgeGetDeviceInfo();

                case DynaBridgeGetVersion.MessageName:
                    return new DynaBridgeGetVersion();

                case DynaBridgeResetDevice.MessageName:
                    return new DynaBridgeResetDevice();

                default:
                    return null;
            }
        }
    }
}
