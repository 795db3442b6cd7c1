using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Utility.Messaging.Resolvers
{
    /// <summary>
    /// Used for to resolve a message from its type name and vice versa.
    /// </summary>
    [PublicAPI]
    public interface IMessageTypeResolver : IReadOnlyMessageTypeResolver
    {
        /// <exception cref="ArgumentException">If message is already defined or CLR type is already resolved.</exception>
        void AddMessageType([NotNull] Type messageType, [NotNull] string messageName);

        /// <summary>
        /// Message type must be decorated with MessageTokenName attribute.
        /// </summary>
        void AddMessageTypes([NotNull] IEnumerable<Type> messageTypes);
    }
}
