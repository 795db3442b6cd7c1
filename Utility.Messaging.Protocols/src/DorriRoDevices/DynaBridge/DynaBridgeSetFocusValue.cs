/*
 * Defines the command moving the focus of one camera address by a step count. Parsing needs
 * exactly the address and one integer, and serializing writes name, space, address, pipe, steps,
 * e.g. SFV 0x21|-20.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using System.Collections.Generic;
    using MediatR;

    public class DynaBridgeSetFocusValue : IXSightMessage<Unit>
    {
        internal const string MessageName = "SFV";

        public DynaBridgeSetFocusValue(DynaBridgeCameraAddress cameraAddress, int steps)
        {
            this.CameraAddress = cameraAddress;
            this.Steps = steps;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        public int Steps { get; }

        internal static DynaBridgeSetFocusValue FromParsedParameters(IReadOnlyList<string> parameters)
        {
            if (parameters.Count != 2)
            {
                throw DorriRoStatusCode.Nok.CreateException($"Expected exactly 2 parameters for command '{MessageName}', but received {parameters.Count}.");
            }

            var cameraAddress = DynaBridgeCameraAddress.FromString(parameters[0]);
            // The steps get no bounds check, so any decoded integer, negative ones included, is
            // kept as is.
            var steps = DorriRoIntCodec.Decode(parameters[1]);

            return new DynaBridgeSetFocusValue(cameraAddress, steps);
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{MessageName} {this.CameraAddress}|{this.Steps}";
        }
    }
}
