/*
 * Defines the command that moves the aperture of one camera address by a step count. It parses
 * from exactly two parameters, the address and an integer, and serializes back as name, space,
 * address, pipe, steps.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using System.Collections.Generic;
    using MediatR;

    public class DynaBridgeSetApertureValue : IXSightMessage<Unit>
    {
        internal const string MessageName = "SAV";

        public DynaBridgeSetApertureValue(DynaBridgeCameraAddress cameraAddress, int steps)
        {
            this.CameraAddress = cameraAddress;
            this.Steps = steps;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        public int Steps { get; }

        internal static DynaBridgeSetApertureValue FromParsedParameters(IReadOnlyList<string> parameters)
        {
            if (parameters.Count != 2)
            {
                throw DorriRoStatusCode.Nok.CreateException($"Expected exactly 2 parameters for command '{MessageName}', but received {parameters.Count}.");
            }

            var cameraAddress = DynaBridgeCameraAddress.FromString(parameters[0]);
            // The step count has no range check, unlike the current value in the aperture reply,
            // so a negative or large value passes through unchanged.
            var steps = DorriRoIntCodec.Decode(parameters[1]);

            return new DynaBridgeSetApertureValue(cameraAddress, steps);
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{MessageName} {this.CameraAddress}|{this.Steps}";
        }
    }
}
