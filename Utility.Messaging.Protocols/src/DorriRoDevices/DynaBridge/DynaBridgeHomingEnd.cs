/*
 * SHE notification from the device saying that a camera axis has released the home position
 * sensor. It carries the camera address and the axis as two '|'-separated parameters. Instances
 * come only from FromParsedParameters because the constructor is private. ToSerializedString
 * writes both fields in the same order.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    /// <summary>
    /// Axis homing end notification. This notification informs that the axis release the home position sensor.
    /// </summary>
    public class DynaBridgeHomingEnd : IXSightMessage, INotification
    {
        internal const string MessageName = "SHE";

        private DynaBridgeHomingEnd([NotNull]DynaBridgeCameraAddress cameraAddress, DynaBridgeCameraAxis cameraAxis)
        {
            CameraAddress = cameraAddress;
            CameraAxis = cameraAxis;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }
        public DynaBridgeCameraAxis CameraAxis { get; }

        internal static DynaBridgeHomingEnd FromParsedParameters(IReadOnlyList<string> parameters)
        {
            // Exactly two parameters are required, and any other count throws a Nok status
            // exception.
            if (parameters.Count != 2)
                throw
                    DorriRoStatusCode.Nok
                        .CreateException($"Expected exactly 2 parameters for notification '{MessageName}', but received {parameters.Count}.");

            return
                new DynaBridgeHomingEnd(
                    DynaBridgeCameraAddress.FromString(parameters[0]),
                    DorriRoEnumCodec.Decode<DynaBridgeCameraAxis>(DorriRoIntCodec.Decode(parameters[1]))
                );
        }

        string IXSightMessage.ToSerializedString()
        {
            // Writing the axis as an integer keeps the output readable by FromParsedParameters.
            return
                $"{MessageName} {CameraAddress.ToString()}|{(int)CameraAxis}";
        }
    }
}
