using MediatR;

namespace Utility.Messaging.Protocols.Generic
{
    /// <summary>
    /// The message sent by which the measurement is started.
    /// </summary>
    public class GenericTextStartMeasuring : IRequest
    {
    }
}
