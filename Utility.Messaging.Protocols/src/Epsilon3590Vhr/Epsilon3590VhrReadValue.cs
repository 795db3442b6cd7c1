using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.Epsilon3590Vhr
{
    /// <summary>
    /// Command - request to send a measured value from the controller
    /// </summary>
    public class Epsilon3590VhrReadValue : IRequest<Epsilon3590VhrValue>
    {
        /// <summary>
        /// Name of this message on the wire.
        /// </summary>
        internal const string MessageName = "?";

        #region Serialization methods

        [Pure]
        internal static string ToSerializedString()
        {
            // The read request is a single "?" with no parameters.
            return MessageName;
        }

        #endregion
    }
}
