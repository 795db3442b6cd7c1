using System.Collections.Generic;
using JetBrains.Annotations;

namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    /// <summary>
    /// Status reply for the getHomingStatus command. This command reports the status on the homing procedure for camera axes.
    /// </summary>
    public class DynaBridgeHomingStatusMessage : IXSightMessage
    {
        /// <summary>
        /// Built only by FromParsedParameters.
        /// </summary>
        private DynaBridgeHomingStatusMessage([NotNull]DynaBridgeCameraAddress cameraAddress, bool isHorizontalActive, bool isVerticalActive, bool isZoomActive, bool isHorizontalDone, bool isVerticalDone, bool isZoomDone)
        {
            CameraAddress = cameraAddress;
            IsHorizontalActive = isHorizontalActive;
            IsVerticalActive = isVerticalActive;
            IsZoomActive = isZoomActive;
            IsHorizontalDone = isHorizontalDone;
            IsVerticalDone = isVerticalDone;
            IsZoomDone = isZoomDone;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        /// <summary>
        /// When true, horizontal axis is being homed.
        /// </summary>
        public bool IsHorizontalActive { get; }
        /// <summary>
        /// When true, vertical axis is being homed.
        /// </summary>
        public bool IsVerticalActive { get; }
        /// <summary>
        /// When true, zoom axis is being homed.
        /// </summary>
        public bool IsZoomActive { get; }
        /// <summary>
        /// When true, horizontal axis is homed to zero position (after the_getHomingStatus command was issued).
        /// </summary>
        public bool IsHorizontalDone { get; }
        /// <summary>
        /// When true, vertical axis is homed to zero position (after the _getHomingStatus command was issued).
        /// </summary>
        public bool IsVerticalDone { get; }
        /// <summary>
        /// When true, zoom axis is homed to zero position (after the _getHomingStatus command was issued).
        /// </summary>
        public bool IsZoomDone { get; }

        /// <summary>
        /// Field order is address, then active flags for horizontal, vertical and zoom, then done
        /// flags in the same axis order.
        /// </summary>
        internal static DynaBridgeHomingStatusMessage FromParsedParameters(IReadOnlyList<string> parameters)
        {
            if (parameters.Count != 7)
                throw
                    DorriRoStatusCode.Nok
                        .CreateException($"Expected exactly 7 parameters for reply 'SMS', but received {parameters.Count}.");

            return
                new DynaBridgeHomingStatusMessage(
                    DynaBridgeCameraAddress.FromString(parameters[0]),
                    DorriRoBoolCodec.Decode(parameters[1]),
                    DorriRoBoolCodec.Decode(parameters[2]),
                    DorriRoBoolCodec.Decode(parameters[3]),
                    DorriRoBoolCodec.Decode(parameters[4]),
                    DorriRoBoolCodec.Decode(parameters[5]),
                    DorriRoBoolCodec.Decode(parameters[6])
                );
        }

        string IXSightMessage.ToSerializedString()
        {
            // Must keep the same flag order as FromParsedParameters, or the flags would be swapped
            // on the round trip.
            return $"SMS {CameraAddress.ToString()}|"
                   +DorriRoBoolCodec.Encode(IsHorizontalActive)+"|"
                   +DorriRoBoolCodec.Encode(IsVerticalActive)+"|"
                   +DorriRoBoolCodec.Encode(IsZoomActive)+"|"
                   +DorriRoBoolCodec.Encode(IsHorizontalDone)+"|"
                   +DorriRoBoolCodec.Encode(IsVerticalDone)+"|"
                   +DorriRoBoolCodec.Encode(IsZoomDone);
        }
    }
}
