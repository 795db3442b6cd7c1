/*
 * Defines the command setting the torque of one axis on one camera address as a percentage. It
 * parses from exactly three parameters and serializes them back as address, numeric axis and
 * percentage, separated by pipes.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using System;
    using System.Collections.Generic;
    using MediatR;

    public class DynaBridgeSetCameraAxisTorque : IXSightMessage<Unit>
    {
        internal const string MessageName = "SMT";

        public DynaBridgeSetCameraAxisTorque(DynaBridgeCameraAddress cameraAddress, DynaBridgeCameraAxis cameraAxis, int torquePercentage)
        {
            // The range 0-100 is inclusive, and the constructor checks it, so it also guards
            // parsed commands: SMT 0x21|1|150 decodes fine and then throws
            // ArgumentOutOfRangeException here, not the Nok status exception.
            if (torquePercentage < 0 || torquePercentage > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(torquePercentage), torquePercentage, $"Invalid torque percentage '{torquePercentage}'. Valid range is 0-100.");
            }

            this.CameraAddress = cameraAddress;
            this.CameraAxis = cameraAxis;
            this.TorquePercentage = torquePercentage;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        public DynaBridgeCameraAxis CameraAxis { get; }

        public int TorquePercentage { get; }

        internal static DynaBridgeSetCameraAxisTorque FromParsedParameters(IReadOnlyList<string> parameters)
        {
            if (parameters.Count != 3)
            {
                throw DorriRoStatusCode.Nok.CreateException($"Expected exactly 3 parameters for command '{MessageName}', but received {parameters.Count}.");
            }

            var cameraAddress = DynaBridgeCameraAddress.FromString(parameters[0]);
            // The axis is decoded as an integer first and then mapped onto the enum.
            var cameraAxis = DorriRoEnumCodec.Decode<DynaBridgeCameraAxis>(DorriRoIntCodec.Decode(parameters[1]));
            var torquePercentage = DorriRoIntCodec.Decode(parameters[2]);

            return new DynaBridgeSetCameraAxisTorque(cameraAddress, cameraAxis, torquePercentage);
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{MessageName} {this.CameraAddress}|{(int)this.CameraAxis}|{this.TorquePercentage}";
        }
    }
}
