/*
 * SME notification from the device saying that an axis movement has finished, identified by camera
 * address and axis. FromParsedParameters reads the two '|'-separated parameters, and
 * ToSerializedString writes them back in the same order. The private constructor means only the
 * parser creates instances. The mapper re-subscribes this type alongside the other three movement
 * and homing notifications.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    /// <summary>
    /// Axis movement end notification. This notification informs that the axis movement is finished.
    /// </summary>
    public class DynaBridgeMovementEnd : IXSightMessage, INotification
    {
        internal const string MessageName = "SME";

        private DynaBridgeMovementEnd([NotNull]DynaBridgeCameraAddress cameraAddress, DynaBridgeCameraAxis cameraAxis)
        {
            CameraAddress = cameraAddress;
            CameraAxis = cameraAxis;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }
        public DynaBridgeCameraAxis CameraAxis { get; }

        internal static DynaBridgeMovementEnd FromParsedParameters(IReadOnlyList<string> parameters)
        {
            // Any count other than two throws a Nok status exception; it does not return null.
            if (parameters.Count != 2)
                throw
                    DorriRoStatusCode.Nok
                        .CreateException($"Expected exactly 2 parameters for notification '{MessageName}', but received {parameters.Count}.");

            return
                new DynaBridgeMovementEnd(
                    DynaBridgeCameraAddress.FromString(parameters[0]),
                    DorriRoEnumCodec.Decode<DynaBridgeCameraAxis>(DorriRoIntCodec.Decode(parameters[1]))
                );
        }

        string IXSightMessage.ToSerializedString()
        {
            // The axis is written as an integer so that FromParsedParameters can decode it back to
            // the same enum value.
            return
                $"{MessageName} {CameraAddress.ToString()}|{(int)CameraAxis}";
        }
    }
}
