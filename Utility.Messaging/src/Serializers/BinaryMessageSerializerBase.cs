/*
 * Shared base for binary serializers. Read and Write check for disposal, take a lock and then call
 * the subclass's ReadInternal or WriteInternal. Reads use a non-blocking try lock, so a second
 * concurrent Read throws InvalidOperationException instead of waiting. Write blocks on an
 * AsyncLock until earlier writes finish. Dispose only marks the object disposed; subclasses
 * release their I/O in an override and then call this one.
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
	public abstract class BinaryMessageSerializerBase : IMessageSerializer
	{
	    protected bool IsDisposed { get; private set; }
	    public ILogger Log { get; set; }

	    public BinaryProtocolConfiguration BinaryConfig { get; }

	    public ProtocolConfiguration Config => BinaryConfig;

		protected readonly SlimTryLock ReadLock = new SlimTryLock();
		protected readonly AsyncLock WriteLock = new AsyncLock();

        protected BinaryMessageSerializerBase(BinaryProtocolConfiguration config)
        {
            BinaryConfig = config ?? throw new ArgumentNullException(nameof(config));
        }

        public virtual void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
            // implement in descendants if needed
        }

        public SerializationMessage Read()
        {
            CheckNotDisposed();

            // The try lock yields null when another read holds it. The using releases the lock
            // when ReadInternal returns or throws.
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

		protected void CheckNotDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            // Later calls return at once, and from then on every Read or Write throws
            // ObjectDisposedException.
            IsDisposed = true;
        }

        public void Dispose()
		{
            Dispose(true);
            GC.SuppressFinalize(this);
        }
	}
}
