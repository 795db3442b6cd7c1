using System;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;

namespace ApiClient.UI
{
    /// <summary>
    /// One message of the loaded contract assembly, as listed in the window.
    /// </summary>
    public sealed class MessageViewModel
    {
        public MessageViewModel(string name, Type type)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Kind = MessageTypeScanner.GetMessageType(type ?? throw new ArgumentNullException(nameof(type)));
        }

        public string Name { get; }

        public MessageKind Kind { get; }

        /// <summary>
        /// A new instance of the message with default values, to be edited and sent.
        /// </summary>
        public object CreateDefaultMessage(IReadOnlyMessageTypeResolver resolver)
            => MessageLister.CreateEmptyMessageInstanceFromName(resolver, Name);

        public override string ToString() => $"{Kind}: {Name}";
    }
}
