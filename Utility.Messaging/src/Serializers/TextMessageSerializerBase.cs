/*
 * Shared base for text serializers, turning messages into strings and back through an
 * ITextMessageMapper, whose Config also serves as TextConfig. Read and Write check for disposal,
 * take the read try lock or the write AsyncLock, and call the subclass's ReadInternal or
 * WriteInternal. Those use TryMapTextToMessage and TryMapMessageToText to filter out whitespace
 * and unmapped text. A second concurrent Read throws InvalidOperationException instead of waiting.
 */
using System;
using Nito.AsyncEx;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Serializers;
using Utils.Common;
using GalriNor.Types.Utilities;
using Utils.Logger;

namespace Utility.Messaging.Serializers
{
	public abstract class TextMessageSerializerBase : IMessageSerializer
	{
		public ILogger Log { get; set; }
	    protected bool IsDisposed { get; private set; }

        protected readonly SlimTryLock ReadLock = new SlimTryLock();
		protected readonly AsyncLock WriteLock = new AsyncLock();

        protected ITextMessageMapper MessageMapper { get; }
		public TextProtocolConfiguration TextConfig => MessageMapper.Config;
		public ProtocolConfiguration Config => TextConfig;

		protected TextMessageSerializerBase(ITextMessageMapper messageMapper)
		{
            MessageMapper = messageMapper ?? throw new ArgumentNullException(nameof(messageMapper));
		}

		/// <summary>
		/// Server setup is passed straight to the mapper.
		/// </summary>
		public virtual void InitializeForServer(IServerEventSubscriber eventSubscriber)
		{
            MessageMapper.InitializeForServer(eventSubscriber);
        }

        public SerializationMessage Read()
        {
            CheckNotDisposed();

            using (var locker = ReadLock.TryAcquireWithUnLocker())
            {
                if (locker == null)
                    throw new InvalidOperationException("Data is already being read.");
                
                return ReadInternal();
            }
        }

        public void Write(SerializationMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            CheckNotDisposed();

            using (WriteLock.Lock())
            {
                WriteInternal(message);
            }
		}

        protected abstract SerializationMessage ReadInternal();

        protected abstract void WriteInternal(SerializationMessage message);

        /// <summary>
        /// Return contract for read loops. True with null means end of input and stops the caller.
        /// False means skip this text and read on. Otherwise the result says whether the mapper
        /// produced a message.
        /// </summary>
        protected bool TryMapTextToMessage(string line, out SerializationMessage serializationMessage)
        {
            if (line == null)
            {
                serializationMessage = null;
                return true;
            }

            // When ignoring is on, text such as "   " is dropped without being logged or mapped.
            if (TextConfig.IgnoreWhiteSpaceMessages && string.IsNullOrWhiteSpace(line))
            {
                serializationMessage = null;
                return false;
            }

            Log?.Debug($"Received text: {line}");

            serializationMessage = MessageMapper.MapStringToMessage(line);
            return serializationMessage != null;
        }
        
        /// <summary>
        /// Null means nothing should be sent, either because the mapper returned null or because
        /// the text is whitespace while whitespace messages are ignored.
        /// </summary>
        protected string TryMapMessageToText(SerializationMessage message)
        {
            string text = MessageMapper.MapMessageToString(message);

            if (text == null)
                return null;

            if (TextConfig.IgnoreWhiteSpaceMessages && string.IsNullOrWhiteSpace(text))
                return null;

            Log?.Debug($"Sending text: {text}");
            return text;
        }

        protected void CheckNotDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            // Only the flag is set here; subclasses free their I/O first and then call this.
            IsDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
	}
}
