using MediatR;

namespace Utility.Messaging.Protocols.Generic
{
    /// <summary>
    /// The message sent by which the measurement is stopped.
    /// </summary>
    public class GenericTextStopMeasuring : IRequest
    {
    }
}
