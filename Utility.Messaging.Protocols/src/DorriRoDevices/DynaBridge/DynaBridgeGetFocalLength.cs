/*
 * Defines the focal-length query for one camera address and its reply, which pairs the address
 * with a single integer. The query serializes as name, space and address. The reply appends the
 * integer after a pipe and is rebuilt from exactly two parameters, so both sides round-trip.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using System.Collections.Generic;

    public class DynaBridgeGetFocalLength : IXSightMessage<DynaBridgeFocalLengthMessage>
    {
        internal const string MessageName = "GFL";

        public DynaBridgeGetFocalLength(DynaBridgeCameraAddress cameraAddress)
        {
            this.CameraAddress = cameraAddress;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        internal static DynaBridgeGetFocalLength FromParsedParameter(string parameter)
        {
            // Address text that DynaBridgeCameraAddress.FromString does not accept throws
            // ArgumentException here.
            return new DynaBridgeGetFocalLength(DynaBridgeCameraAddress.FromString(parameter));
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{MessageName} {this.CameraAddress}";
        }
    }

    public class DynaBridgeFocalLengthMessage : IXSightMessage
    {
        private DynaBridgeFocalLengthMessage(DynaBridgeCameraAddress cameraAddress, int focalLength)
        {
            this.CameraAddress = cameraAddress;
            this.FocalLength = focalLength;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        public int FocalLength { get; }

        internal static DynaBridgeFocalLengthMessage FromParsedParameters(IReadOnlyList<string> parameters)
        {
            // The address plus the focal length make two items, and any other count raises the Nok
            // status exception. The decoded value gets no range check.
            if (parameters.Count != 2)
            {
                throw DorriRoStatusCode.Nok.CreateException($"Expected exactly 2 parameters for reply '{DynaBridgeGetFocalLength.MessageName}', but received {parameters.Count}.");
            }

            var cameraAddress = DynaBridgeCameraAddress.FromString(parameters[0]);
            var focalLength = DorriRoIntCodec.Decode(parameters[1]);

            return new DynaBridgeFocalLengthMessage(cameraAddress, focalLength);
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{DynaBridgeGetFocalLength.MessageName} {this.CameraAddress}|{this.FocalLength}";
        }
    }
}
