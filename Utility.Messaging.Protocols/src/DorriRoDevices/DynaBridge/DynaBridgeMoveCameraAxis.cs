using System.Collections.Generic;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    /// <summary>
    /// The function forces the camera system/lens unit to move to the specified position.
    /// The position can vary depending on the surface contact and wear condition of the system
    /// Note, when the camera axis is moving due to command 'moveCameraAxis' (SMM), the distance given to the command given should not exceed 30,000 steps.
    /// </summary>
    public class DynaBridgeMoveCameraAxis : IXSightMessage, IRequest
    {
        /// <summary>
        /// Also the key the mapper switches on in ParseStructuredCommand, so both must change
        /// together.
        /// </summary>
        internal const string MessageName = "SMM";

        /// <summary>
        /// TargetPosition is not range-checked here; the 30,000-step limit in the summary is left
        /// to the caller.
        /// </summary>
        public DynaBridgeMoveCameraAxis([NotNull]DynaBridgeCameraAddress cameraAddress, DynaBridgeCameraAxis cameraAxis, int targetPosition)
        {
            CameraAddress = cameraAddress;
            CameraAxis = cameraAxis;
            TargetPosition = targetPosition;
        }

        #region IXSightMessage Properties

        public DynaBridgeCameraAddress CameraAddress { get; }
        public DynaBridgeCameraAxis CameraAxis { get; }
        public int TargetPosition { get; }

        #endregion

        internal static DynaBridgeMoveCameraAxis FromParsedParameters(IReadOnlyList<string> parameters)
        {
            // Parameter order is address, axis, target position, matching ToSerializedString.
            if (parameters.Count != 3)
                throw
                    DorriRoStatusCode.Nok
                        .CreateException($"Expected exactly 3 parameters for command '{MessageName}', but received {parameters.Count}.");

            return
                new DynaBridgeMoveCameraAxis(
                    DynaBridgeCameraAddress.FromString(parameters[0]),
                    DorriRoEnumCodec.Decode<DynaBridgeCameraAxis>(DorriRoIntCodec.Decode(parameters[1])),
                    DorriRoIntCodec.Decode(parameters[2])
                );
        }

        string IXSightMessage.ToSerializedString()
        {
            // The axis is written as its integer value because DorriRoEnumCodec decodes it from an
            // integer on the way back in.
            return
                $"{MessageName} {CameraAddress.ToString()}|{(int)CameraAxis}|{TargetPosition}";
        }
    }
}
