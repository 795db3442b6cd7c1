/*
 * Command switching bus power on or off. DorriRoBoolCodec decodes the single parameter, and its
 * Encode writes it back, so parsing and serializing use the same boolean form after the name and a
 * space.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using MediatR;

    public class DynaBridgeSetBusPowerControl : IXSightMessage<Unit>
    {
        internal const string MessageName = "BPC";

        public DynaBridgeSetBusPowerControl(bool enableBusPower)
        {
            this.EnableBusPower = enableBusPower;
        }

        public bool EnableBusPower { get; }

        internal static DynaBridgeSetBusPowerControl FromParsedParameter(string parameter)
        {
            return new DynaBridgeSetBusPowerControl(DorriRoBoolCodec.Decode(parameter));
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{MessageName} {DorriRoBoolCodec.Encode(this.EnableBusPower)}";
        }
    }
}
