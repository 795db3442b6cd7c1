/*
 * Request for the homing status of one camera, named SMS on the wire and followed by the camera
 * address. The mapper's single-parameter parser builds it through FromParsedParameter, and
 * ToSerializedString writes it back in the same form. Its declared reply type is
 * DynaBridgeHomingStatusMessage.
 */
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    /// <summary>
    /// Get status on the homing procedure for camera axes.
    /// </summary>
    public class DynaBridgeGetHomingStatus : IXSightMessage, IRequest<DynaBridgeHomingStatusMessage>
    {
        internal const string MessageName = "SMS";

        public DynaBridgeGetHomingStatus([NotNull]DynaBridgeCameraAddress cameraAddress)
        {
            CameraAddress = cameraAddress;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        internal static DynaBridgeGetHomingStatus FromParsedParameter(string parameter)
        {
            return new DynaBridgeGetHomingStatus(DynaBridgeCameraAddress.FromString(parameter));
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{MessageName} {CameraAddress.ToString()}";
        }
    }
}
