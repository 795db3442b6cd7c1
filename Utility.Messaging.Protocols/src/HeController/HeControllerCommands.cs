using MediatR;

namespace Utility.Messaging.Protocols.HeController
{
    /// <summary>
    /// HE Controller command - start the controller.
    /// </summary>
    public class HeControllerStartTestCommand : IRequest
    {
        /// <summary>
        /// Name of this message.
        /// </summary>
        internal const string MessageName = "ST";
    }

    /// <summary>
    /// HE Controller command - stop the controller.
    /// </summary>
    public class HeControllerStopAllCommand : IRequest
    {
        /// <summary>
        /// Name of this message.
        /// </summary>
        internal const string MessageName = "SA";
    }
}
