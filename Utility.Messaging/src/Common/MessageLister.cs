using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Common
{
    /// <summary>
    /// Builds sample messages for every name the resolver knows, for listing or documentation.
    /// </summary>
    [PublicAPI]
    public static class MessageLister
    {
        /// <summary>
        /// Iterates through the all supported messages's names and instances from a JSON serializer.
        /// NOTE: A created instance shares data across iterations, it is overwritten.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        public static IEnumerable<string> ListAllClientMessages([NotNull] IReadOnlyMessageTypeResolver resolver,
            [NotNull] IMessageSerializerFactory factory)
        {
            if (resolver == null)
                throw new ArgumentNullException(nameof(resolver));
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));

            // One stream is reused. Each message is written, read back from position 0, and the
            // stream is cleared before the next one.
            using (MemoryStream stream = new MemoryStream())
            using (IMessageSerializerAsync jsonSerializer = factory.Create(stream, null))
            {
                // Reading the output back as text only works for a text format.
                if (jsonSerializer.Config.IsBinary)
                    throw new NotSupportedException("Specified factory constructed a binary serializer which is not supported.");
                foreach (string messageName in resolver.MessageNames)
                {
                    object emptyInstance = CreateEmptyMessageInstanceFromName(resolver, messageName);
                    jsonSerializer.Write(new SerializationMessage(null, emptyInstance));
                    stream.Position = 0;
                    // The StreamReader is not disposed, because disposing it would close the
                    // shared stream.
                    yield return new StreamReader(stream).ReadToEnd();
                    stream.Position = 0;
                    stream.SetLength(0);
                }
            }
        }

        /// <summary>
        /// Creates a CLR instance based on the name given by searching existing messages.
        /// This is used for serializing a full message response.
        /// The message type must have a matching constructor for the serializer to succeed in deserializing it.
        /// </summary>
        /// <exception cref="MessageTypeCouldNotBeResolvedException">If type cannot be resolved from the specified message name.</exception>
        [NotNull]
        public static object CreateEmptyMessageInstanceFromName([NotNull] IReadOnlyMessageTypeResolver resolver,
            [NotNull] string messageName)
        {
            // Throws when the name is unknown or the type has no usable constructor.
            if (resolver == null)
                throw new ArgumentNullException(nameof(resolver));
            if (messageName == null)
                throw new ArgumentNullException(nameof(messageName));
            Type type = resolver.GetMessageType(messageName);
            // SingleOrDefault throws if more than one constructor matches. Private constructors
            // are included, so types with a private parameterless constructor are still supported.
            var constructorInfo = type.GetTypeInfo().DeclaredConstructors
                .SingleOrDefault(ci => !ci.IsAbstract && !ci.IsStatic && ci.GetParameters().Length == 0);
            if (constructorInfo != null)
                return constructorInfo.Invoke(new object[0]);
            // If no parameter-less constructor is found Activator.CreateInstance() will use the default one.
            return Activator.CreateInstance(type);
        }
    }
}
