using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices
{
    /// <summary>
    /// A message of the DorriRo device family (PulseGen, DynaBridge) that writes itself as one text line.
    /// </summary>
    public interface IXSightMessage
    {
        string ToSerializedString();
    }

    /// <summary>
    /// A DorriRo request answered with TResponse (Unit for commands answered with a status only).
    /// </summary>
    public interface IXSightMessage<out TResponse> : IXSightMessage, IRequest<TResponse>
    {
    }

    /// <summary>
    /// Makes the device's reply from a received line; null when the line is no reply it knows.
    /// </summary>
    internal interface IXSightCommonReplyFactory
    {
        IXSightMessage Create(string response);
    }

    /// <summary>
    /// Makes the command for a name received without parameters; null for an unknown name.
    /// </summary>
    internal interface IXSightCommonCommandFactory
    {
        IXSightMessage Create(string messageName);
    }

    /// <summary>
    /// Status replies of the DorriRo devices; see DorriRoStatusCodeExtensions for the wire strings.
    /// </summary>
    public enum DorriRoStatusCode
    {
        Ok,
        Nok,
        UnknownCmd
    }
}
