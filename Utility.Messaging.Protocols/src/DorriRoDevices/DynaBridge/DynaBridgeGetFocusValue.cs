/*
 * Defines the focus-value query for one camera address and its reply, which pairs the address with
 * the current focus as an integer. Reply parsing expects exactly the address and one integer.
 * ToSerializedString writes them back as name, space, address, pipe, value, e.g. GFV 0x21|250.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using System.Collections.Generic;

    public class DynaBridgeGetFocusValue : IXSightMessage<DynaBridgeFocusValueMessage>
    {
        internal const string MessageName = "GFV";

        public DynaBridgeGetFocusValue(DynaBridgeCameraAddress cameraAddress)
        {
            this.CameraAddress = cameraAddress;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        internal static DynaBridgeGetFocusValue FromParsedParameter(string parameter)
        {
            // The single parameter must be a camera address; anything else throws
            // ArgumentException from DynaBridgeCameraAddress.FromString.
            return new DynaBridgeGetFocusValue(DynaBridgeCameraAddress.FromString(parameter));
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{MessageName} {this.CameraAddress}";
        }
    }

    public class DynaBridgeFocusValueMessage : IXSightMessage
    {
        private DynaBridgeFocusValueMessage(DynaBridgeCameraAddress cameraAddress, int currentValue)
        {
            this.CameraAddress = cameraAddress;
            this.CurrentValue = currentValue;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        public int CurrentValue { get; }

        internal static DynaBridgeFocusValueMessage FromParsedParameters(IReadOnlyList<string> parameters)
        {
            // A count other than two raises the Nok status exception. Unlike the aperture reply,
            // no bounds are carried, so any decoded integer is accepted.
            if (parameters.Count != 2)
            {
                throw DorriRoStatusCode.Nok.CreateException($"Expected exactly 2 parameters for reply '{DynaBridgeGetFocusValue.MessageName}', but received {parameters.Count}.");
            }

            var cameraAddress = DynaBridgeCameraAddress.FromString(parameters[0]);
            var currentValue = DorriRoIntCodec.Decode(parameters[1]);

            return new DynaBridgeFocusValueMessage(cameraAddress, currentValue);
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{DynaBridgeGetFocusValue.MessageName} {this.CameraAddress}|{this.CurrentValue}";
        }
    }
}
