/*
 * Defines the request for an acceleration reading from one camera address, and the reply carrying
 * three axis values. The request serializes as the name, a space and the address. The reply adds
 * the three numbers, separated by pipes, and is rebuilt from a four-item parameter list decoded
 * field by field.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using System.Collections.Generic;
    using MediatR;
    using Utilities;

    public class DynaBridgeGetAcceleration : IXSightMessage<DynaBridgeAccelerationMessage>
    {
        internal const string MessageName = "GSA";

        public DynaBridgeGetAcceleration(DynaBridgeCameraAddress cameraAddress)
        {
            this.CameraAddress = cameraAddress;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        /// <summary>
        /// Only the address is carried, and any text that is not a valid camera address throws from
        /// DynaBridgeCameraAddress.FromString.
        /// </summary>
        internal static DynaBridgeGetAcceleration FromParsedParameter(string parameter)
        {
            return new DynaBridgeGetAcceleration(DynaBridgeCameraAddress.FromString(parameter));
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{MessageName} {this.CameraAddress}";
        }
    }

    public class DynaBridgeAccelerationMessage : IXSightMessage
    {
        private DynaBridgeAccelerationMessage(DynaBridgeCameraAddress cameraAddress, double x, double y, double z)
        {
            this.CameraAddress = cameraAddress;
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        internal static DynaBridgeAccelerationMessage FromParsedParameters(IReadOnlyList<string> parameters)
        {
            // The address plus X, Y and Z make four items, and any other count raises the Nok
            // status exception before anything is decoded.
            if (parameters.Count != 4)
            {
                throw DorriRoStatusCode.Nok.CreateException($"Expected exactly 4 parameters for reply '{DynaBridgeGetAcceleration.MessageName}', but received {parameters.Count}.");
            }

            var cameraAddress = DynaBridgeCameraAddress.FromString(parameters[0]);
            var x = DorriRoDoubleCodec.Decode(parameters[1]);
            var y = DorriRoDoubleCodec.Decode(parameters[2]);
            var z = DorriRoDoubleCodec.Decode(parameters[3]);

            return new DynaBridgeAccelerationMessage(cameraAddress, x, y, z);
        }

        /// <summary>
        /// Numbers are written with NumberToString so that DorriRoDoubleCodec can read them back.
        /// </summary>
        string IXSightMessage.ToSerializedString()
        {
            // A pipe, not a space, joins the address to the first number, so a reply reads like
            // GSA 0x21|x|y|z; this matches the four parameters FromParsedParameters takes back.
            return $"{DynaBridgeGetAcceleration.MessageName} {this.CameraAddress}|"
                   + SimpleNumberFormatter.NumberToString(this.X, true) + "|" + SimpleNumberFormatter.NumberToString(this.Y, true) + "|" + SimpleNumberFormatter.NumberToString(this.Z, true);
        }
    }
}
