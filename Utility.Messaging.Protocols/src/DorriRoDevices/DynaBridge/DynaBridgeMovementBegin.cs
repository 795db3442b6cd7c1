/*
 * SMB notification from the device saying that an axis has started moving towards its final
 * position. It carries the camera address and the axis as two '|'-separated parameters. The
 * private constructor means instances come only from FromParsedParameters. ToSerializedString
 * writes the same two fields, and the mapper re-subscribes this type as a server event.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    /// <summary>
    /// Axis movement begin notification. This notification informs that the axis moving towards the final position is started.
    /// </summary>
    public class DynaBridgeMovementBegin : IXSightMessage, INotification
    {
        internal const string MessageName = "SMB";

        private DynaBridgeMovementBegin([NotNull]DynaBridgeCameraAddress cameraAddress, DynaBridgeCameraAxis cameraAxis)
        {
            CameraAddress = cameraAddress;
            CameraAxis = cameraAxis;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }
        public DynaBridgeCameraAxis CameraAxis { get; }

        internal static DynaBridgeMovementBegin FromParsedParameters(IReadOnlyList<string> parameters)
        {
            // The mapper already returns null for any count other than two. This check throws a
            // Nok status exception for direct callers that pass a different count.
            if (parameters.Count != 2)
                throw
                    DorriRoStatusCode.Nok
                        .CreateException($"Expected exactly 2 parameters for notification '{MessageName}', but received {parameters.Count}.");

            return
                new DynaBridgeMovementBegin(
                    DynaBridgeCameraAddress.FromString(parameters[0]),
                    DorriRoEnumCodec.Decode<DynaBridgeCameraAxis>(DorriRoIntCodec.Decode(parameters[1]))
                );
        }

        string IXSightMessage.ToSerializedString()
        {
            // The axis is cast to int because FromParsedParameters decodes it from an integer.
            return
                $"{MessageName} {CameraAddress.ToString()}|{(int)CameraAxis}";
        }
    }
}
