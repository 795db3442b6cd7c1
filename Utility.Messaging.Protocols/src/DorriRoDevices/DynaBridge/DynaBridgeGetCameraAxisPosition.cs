/*
 * Defines the command asking for the position of one axis on one camera address, whose reply type
 * is DynaBridgeCameraAxisPositionMessage. It parses from exactly two parameters and serializes
 * back to the same address|axis form.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using System.Collections.Generic;

    public class DynaBridgeGetCameraAxisPosition : IXSightMessage<DynaBridgeCameraAxisPositionMessage>
    {
        internal const string MessageName = "GMP";

        public DynaBridgeGetCameraAxisPosition(DynaBridgeCameraAddress cameraAddress, DynaBridgeCameraAxis cameraAxis)
        {
            this.CameraAddress = cameraAddress;
            this.CameraAxis = cameraAxis;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        public DynaBridgeCameraAxis CameraAxis { get; }

        internal static DynaBridgeGetCameraAxisPosition FromParsedParameters(IReadOnlyList<string> parameters)
        {
            if (parameters.Count != 2)
            {
                throw DorriRoStatusCode.Nok.CreateException($"Expected exactly 2 parameters for command '{MessageName}', but received {parameters.Count}.");
            }

            var cameraAddress = DynaBridgeCameraAddress.FromString(parameters[0]);
            // The axis arrives as an integer and DorriRoEnumCodec maps it onto the enum.
            // ToSerializedString casts it back to int, so the wire form stays numeric, e.g. GMP
            // 0x21|1.
            var cameraAxis = DorriRoEnumCodec.Decode<DynaBridgeCameraAxis>(DorriRoIntCodec.Decode(parameters[1]));

            return new DynaBridgeGetCameraAxisPosition(cameraAddress, cameraAxis);
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{MessageName} {this.CameraAddress}|{(int)this.CameraAxis}";
        }
    }
}
