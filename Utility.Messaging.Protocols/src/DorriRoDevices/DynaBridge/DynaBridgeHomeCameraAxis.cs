/*
 * SMH command that homes one axis of one camera in a given direction. It carries three
 * '|'-separated parameters: camera address, axis and direction. FromParsedParameters rebuilds it
 * from parameters that have already been split, and ToSerializedString writes the same three
 * fields in the same order, so each can read what the other produces.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    /// <summary>
    /// Camera axis home command. Starts the axis the move to the mechanical zero position or from the mechanical zero to the lens maximum position. If the axis is already moving, the movement is stopped.
    /// </summary>
    public class DynaBridgeHomeCameraAxis : IXSightMessage, IRequest
    {
        internal const string MessageName = "SMH";

        public DynaBridgeHomeCameraAxis([NotNull]DynaBridgeCameraAddress cameraAddress, DynaBridgeCameraAxis cameraAxis, DynaBridgeHomingDirection direction)
        {
            CameraAddress = cameraAddress;
            CameraAxis = cameraAxis;
            Direction = direction;
        }

        #region IXSightMessage Properties

        public DynaBridgeCameraAddress CameraAddress { get; }
        public DynaBridgeCameraAxis CameraAxis { get; }
        public DynaBridgeHomingDirection Direction { get; }

        #endregion

        internal static DynaBridgeHomeCameraAxis FromParsedParameters(IReadOnlyList<string> parameters)
        {
            // The mapper checks for three parameters before it calls this method. This check
            // throws a Nok status exception when any other caller passes a different count.
            if (parameters.Count != 3)
                throw
                    DorriRoStatusCode.Nok
                        .CreateException($"Expected exactly 3 parameters for command '{MessageName}', but received {parameters.Count}.");

            return
                new DynaBridgeHomeCameraAxis(
                    DynaBridgeCameraAddress.FromString(parameters[0]),
                    DorriRoEnumCodec.Decode<DynaBridgeCameraAxis>(DorriRoIntCodec.Decode(parameters[1])),
                    DorriRoEnumCodec.Decode<DynaBridgeHomingDirection>(DorriRoIntCodec.Decode(parameters[2]))
                );
        }

        string IXSightMessage.ToSerializedString()
        {
            // Axis and direction are written as integers because FromParsedParameters decodes both
            // from integers.
            return
                $"{MessageName} {CameraAddress.ToString()}|{(int)CameraAxis}|{(int)Direction}";
        }
    }
}
