/*
 * Keeps a two-way mapping between message types and message names in two parallel lists, where the
 * type at index i pairs with the name at index i. Entries are added through AddMessageType or
 * AddMessageTypes and looked up in either direction with a linear IndexOf search; a miss throws
 * CommunicationException with MessageTypeCouldNotBeResolved. When no name is given, the virtual
 * GetMessageNameFromMessageType supplies one. The base version always throws, so subclasses such
 * as ContractMessageTypeResolver override it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Utility.Messaging.Common;
using Utils.Logger;

namespace Utility.Messaging.Resolvers
{
    public class MessageTypeResolver : IMessageTypeResolver
    {
        protected readonly ILogger Log;

        /// <summary>
        /// Both lists grow only together, in AddMessageType, which keeps their indices aligned.
        /// </summary>
        private readonly List<Type> _messageTypes = new List<Type>();
        /// <summary>
        /// AsReadOnly returns a wrapper over the live list, so later additions show through it.
        /// </summary>
        public ReadOnlyCollection<Type> MessageTypes => _messageTypes.AsReadOnly();

        private readonly List<string> _messageNames = new List<string>();
        public ReadOnlyCollection<string> MessageNames => _messageNames.AsReadOnly();

        /// <summary>
        /// Log is set before the built-in messages are registered. With true, the four server
        /// message types take their names straight from their DataContract Name, even in a subclass
        /// that overrides the name lookup.
        /// </summary>
        public MessageTypeResolver(bool registerInternalServerMessages)
        {
            Log = LogManager.GetLogger(GetType());

            if (registerInternalServerMessages)
                RegisterServerMessages();
        }

        private void RegisterServerMessages()
        {
            RegisterServerMessage(typeof(StatusData));
            RegisterServerMessage(typeof(ListMessages));
            RegisterServerMessage(typeof(MessageList));
            RegisterServerMessage(typeof(SubscribeServerEvent));
        }

        private void RegisterServerMessage(Type messageType)
        {
            if (messageType == null)
                throw new ArgumentNullException(nameof(messageType));

            AddMessageType(messageType, MessageTypeScanner.GetValidMessageTypeNameFromAttribute(messageType));
        }

        public void AddMessageType(Type messageType, string messageName)
        {
            if (messageType == null)
                throw new ArgumentNullException(nameof(messageType));

            // Both uniqueness checks run before either list is touched, so a rejected type or name
            // leaves the lists unchanged and aligned.
            if (_messageTypes.IndexOf(messageType) >= 0)
                throw new ArgumentException("All messages must have unique types, " + messageType.Name + " already exists in the resolver.");

            // A null name goes to the virtual lookup; in this base class that lookup throws
            // NotSupportedException.
            if (messageName == null)
                messageName = GetMessageNameFromMessageType(messageType);

            // Names compare with ordinal, case-sensitive string equality, so "Ping" and "ping"
            // count as different names.
            if (_messageNames.IndexOf(messageName) >= 0)
                throw new ArgumentException("All messages must have unique names, " + messageName + " already exists in the resolver.");

            _messageTypes.Add(messageType);
            _messageNames.Add(messageName);
        }

        protected virtual string GetMessageNameFromMessageType(Type messageType)
        {
            if (messageType == null)
                throw new ArgumentNullException(nameof(messageType));

            throw new NotSupportedException("This type of message resolver cannot automatically determined message name from its type '" + messageType.Name + "'.");
        }

        public void AddMessageTypes(IEnumerable<Type> messageTypes)
        {
            if (messageTypes == null)
                throw new ArgumentNullException(nameof(messageTypes));

            // Types are added one at a time, so a duplicate partway through throws after the
            // earlier types have already been kept.
            foreach (var messageType in messageTypes)
                AddMessageType(messageType, null);
        }

        public Type GetMessageType(string messageName)
        {
            if (messageName == null)
                throw new ArgumentNullException(nameof(messageName));

            int pos = _messageNames.IndexOf(messageName);

            if (pos < 0)
                throw new CommunicationException(null, CommunicationStatusCode.MessageTypeCouldNotBeResolved, "There is no type associated with the message name of " + messageName + ".");

            return _messageTypes[pos];
        }

        public string GetMessageName(Type messageType)
        {
            if (messageType == null)
                throw new ArgumentNullException(nameof(messageType));

            int pos = _messageTypes.IndexOf(messageType);

            if (pos < 0)
                throw new CommunicationException(null, CommunicationStatusCode.MessageTypeCouldNotBeResolved, "There is no message name associated with the message type of " + messageType.Name + ".");

            return _messageNames[pos];
        }
    }
}
