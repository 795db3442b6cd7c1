using System.Buffers;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    /// <summary>
    /// The movement position at the given camera axis.
    /// Sent by the device in response to a get camera axis position command.
    /// The position can vary depending on the surface contact and wear condition of the system.
    /// </summary>
    public class DynaBridgeCameraAxisPositionMessage : IXSightMessage
    {
        /// <summary>
        /// Built only by FromParsedParameters, so every instance comes from a parsed 'GMP' reply.
        /// </summary>
        private DynaBridgeCameraAxisPositionMessage([NotNull]DynaBridgeCameraAddress cameraAddress, DynaBridgeCameraAxis cameraAxis, int currentValue)
        {
            CameraAddress = cameraAddress;
            CameraAxis = cameraAxis;
            CurrentValue = currentValue;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }
        public DynaBridgeCameraAxis CameraAxis { get; }
        public int CurrentValue { get; }

        internal static DynaBridgeCameraAxisPositionMessage FromParsedParameters(IReadOnlyList<string> parameters)
        {
            // The mapper already returns null for any count other than 3, so this throw only fires
            // when called from elsewhere.
            if (parameters.Count != 3)
                throw
                    DorriRoStatusCode.Nok
                        .CreateException($"Expected exactly 3 parameters for reply 'GMP', but received {parameters.Count}.");

            return
                new DynaBridgeCameraAxisPositionMessage(
                    DynaBridgeCameraAddress.FromString(parameters[0]),
                    DorriRoEnumCodec.Decode<DynaBridgeCameraAxis>(DorriRoIntCodec.Decode(parameters[1])),
                    DorriRoIntCodec.Decode(parameters[2])
                );
        }

        string IXSightMessage.ToSerializedString()
        {
            // Field order must mirror FromParsedParameters: address, axis as its integer value,
            // then position, all separated by '|'.
            return
                $"GMP {CameraAddress.ToString()}|{(int)CameraAxis}|{CurrentValue}";
        }
    }
}
