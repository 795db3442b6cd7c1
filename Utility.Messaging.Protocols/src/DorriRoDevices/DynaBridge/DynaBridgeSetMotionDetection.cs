/*
 * Command turning motion detection on or off. Its one parameter goes through DorriRoBoolCodec in
 * both directions, so a parsed command serializes back to the same encoded flag after the name and
 * a space.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using MediatR;

    public class DynaBridgeSetMotionDetection : IXSightMessage<Unit>
    {
        internal const string MessageName = "MOD";

        public DynaBridgeSetMotionDetection(bool enable)
        {
            this.Enable = enable;
        }

        public bool Enable { get; }

        internal static DynaBridgeSetMotionDetection FromParsedParameter(string parameter)
        {
            return new DynaBridgeSetMotionDetection(DorriRoBoolCodec.Decode(parameter));
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{MessageName} {DorriRoBoolCodec.Encode(this.Enable)}";
        }
    }
}
