/*
 * Resolves message names from each type's DataContract Name. The factory scans the given
 * assemblies with MessageTypeScanner and registers every type found with a null name, so the
 * overridden GetMessageNameFromMessageType supplies that name. Passing true to the base
 * constructor registers the built-in server messages first, so a scanned type that reuses one of
 * their types or names makes AddMessageType throw ArgumentException.
 */
using System;
using System.Reflection;
using JetBrains.Annotations;

namespace Utility.Messaging.Resolvers
{
    public class ContractMessageTypeResolver : MessageTypeResolver
    {
        [NotNull]
        public static ContractMessageTypeResolver CreateFromAssemblies([NotNull] params Assembly[] messageAssemblies)
        {
            if (messageAssemblies == null)
                throw new ArgumentNullException(nameof(messageAssemblies));

            var resolver = new ContractMessageTypeResolver();

            var types = MessageTypeScanner.ScanAssembliesForPublicMessageTypes(messageAssemblies);

            resolver.AddMessageTypes(types);

            return resolver;
        }

        public ContractMessageTypeResolver() : base(true)
        {

        }

        protected override string GetMessageNameFromMessageType(Type messageType)
        {
            if (messageType == null)
                throw new ArgumentNullException(nameof(messageType));

            return MessageTypeScanner.GetValidMessageTypeNameFromAttribute(messageType);
        }
	}
}
