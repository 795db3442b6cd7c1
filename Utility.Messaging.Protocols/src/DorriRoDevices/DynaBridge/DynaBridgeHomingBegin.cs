/*
 * SHB notification from the device saying that homing of one camera axis has started. It carries
 * the camera address and the axis as two '|'-separated parameters. The constructor is private, so
 * instances are only created through FromParsedParameters. The mapper also re-subscribes this type
 * as a server event.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    /// <summary>
    /// Axis homing begin notification. This notification informs that the axis moving towards home position is started.
    /// </summary>
    public class DynaBridgeHomingBegin : IXSightMessage, INotification
    {
        internal const string MessageName = "SHB";

        private DynaBridgeHomingBegin([NotNull]DynaBridgeCameraAddress cameraAddress, DynaBridgeCameraAxis cameraAxis)
        {
            CameraAddress = cameraAddress;
            CameraAxis = cameraAxis;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }
        public DynaBridgeCameraAxis CameraAxis { get; }

        internal static DynaBridgeHomingBegin FromParsedParameters(IReadOnlyList<string> parameters)
        {
            // Any count other than two throws a Nok status exception instead of returning null.
            if (parameters.Count != 2)
                throw
                    DorriRoStatusCode.Nok
                        .CreateException($"Expected exactly 2 parameters for notification '{MessageName}', but received {parameters.Count}.");

            return
                new DynaBridgeHomingBegin(
                    DynaBridgeCameraAddress.FromString(parameters[0]),
                    DorriRoEnumCodec.Decode<DynaBridgeCameraAxis>(DorriRoIntCodec.Decode(parameters[1]))
                );
        }

        string IXSightMessage.ToSerializedString()
        {
            // The axis is written as its integer value, matching how FromParsedParameters reads it
            // back.
            return
                $"{MessageName} {CameraAddress.ToString()}|{(int)CameraAxis}";
        }
    }
}
