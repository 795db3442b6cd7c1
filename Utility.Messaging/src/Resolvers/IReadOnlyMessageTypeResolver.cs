using System;
using System.Collections.ObjectModel;
using JetBrains.Annotations;

namespace Utility.Messaging.Resolvers
{
    /// <summary>
    /// Used for to resolve a message from its type name and vice versa.
    /// </summary>
    [PublicAPI]
    public interface IReadOnlyMessageTypeResolver
    {
        /// <summary>
        /// These lists line up with GetMessageType and GetMessageName. A name that is not known
        /// makes those throw.
        /// </summary>
        [NotNull]
        ReadOnlyCollection<string> MessageNames { get; }

        [NotNull]
        ReadOnlyCollection<Type> MessageTypes { get; }

        /// <summary>
        /// Never returns null. It throws when the name cannot be resolved.
        /// </summary>
        [NotNull]
        Type GetMessageType(string messageName);

        [NotNull]
        string GetMessageName([NotNull] Type messageType);
    }
}
