/*
 * Connects a client to a server over a stream and exposes it as a MediatR mediator. Commands and
 * queries each take a new transaction number, are sent, and are matched against replies drawn from
 * a bounded buffer. Incoming notifications skip that buffer and go to a local event aggregator
 * that callers reach through GetEvent. A single-slot semaphore lets only one outgoing message be
 * in flight at a time. Dispose takes the dispose lock once, after which sends stop releasing the
 * semaphore and new round trips throw ObjectDisposedException.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using JetBrains.Annotations;
using MediatR;
using Prism.Events;
using Utility.Messaging.Common;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;
using Utility.Messaging.Utilities;
using Utils.Common;
using GalriNor.Types.Utilities;

namespace Utility.Messaging.Processors
{
    internal class ClientStreamProcessor : StreamProcessor, IClientStreamProcessor
    {
        public event EventHandler ServerDisconnected;

        /// <summary>
        /// Local pub/sub hub that received notifications and background datagrams are published to;
        /// subscribers obtain typed events from it through GetEvent.
        /// </summary>
        private readonly IEventAggregator _eventAggregator = new EventAggregator();
        private readonly SlimTryLock _disposeLock = new SlimTryLock();
        /// <summary>
        /// Initial and maximum count of 1, so Send, Send&lt;TResponse&gt; and Publish serialize all
        /// writes and request/reply pairs.
        /// </summary>
        private readonly SemaphoreSlim _messageSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Holds non-notification replies until ReadExpectedAsync takes them; once 100 are waiting,
        /// Post returns false and further replies are dropped.
        /// </summary>
        private readonly BufferBlock<SerializationMessage> _bufferBlock
            = new BufferBlock<SerializationMessage>(new DataflowBlockOptions { BoundedCapacity = MaxReceivedMessages });

        private const int MaxReceivedMessages = 100;
        /// <summary>
        /// Shared counter behind Interlocked.Increment; starts at 0, so the first request carries
        /// TN 1.
        /// </summary>
        private int _transactionNumber;

        private bool WaitForCommandReply => Serializer.Config.ResponseBehaviors.HasFlag(CommunicationResponseBehaviors.WaitForCommandReply);

        /// <summary>
        /// True when the config does not ask for TN checking, letting ReadExpectedAsync accept a
        /// reply that has no TN.
        /// </summary>
        private bool AllowNullTnInResponse => !Serializer.Config.ResponseBehaviors.HasFlag(CommunicationResponseBehaviors.CheckMessageTransactionNumber);

        protected override bool SendErrorOnReadFailure => false;

        /// <summary>
        /// Time in milliseconds to wait for a message.
        /// </summary>
        public int MaxReceiveTimeMs { get; set; } = 2200;

        internal ClientStreamProcessor(IMessageSerializerFactory serializerFactory,
                                       Stream stream,
                                       ISerialPort serialPort,
                                       IDatagramService datagramService,
                                       CancellationToken ct)
            : base(serializerFactory, stream, serialPort, datagramService, ct)
        { }

        /// <summary>
        /// The dispose lock is held only after Dispose has run, so Locked doubles as the disposed
        /// flag.
        /// </summary>
        private void CheckNotDisposed()
        {
            if (_disposeLock.Locked)
                throw new ObjectDisposedException(GetType().Name);
        }

        public SubscribeServerEvent TryCreateServerEventSubscriptionCommand<TPayload>()
            where TPayload : INotification
        {
            return TryCreateServerEventSubscriptionCommand(typeof(TPayload));
        }

        /// <summary>
        /// Returns null rather than throwing when the resolver does not list SubscribeServerEvent;
        /// otherwise it builds the command from the resolver's name for the payload type.
        /// </summary>
        public SubscribeServerEvent TryCreateServerEventSubscriptionCommand(Type payloadType)
        {
            if (payloadType == null)
                throw new ArgumentNullException(nameof(payloadType));
            if (!IsMessageSupported<SubscribeServerEvent>())
                return null;
            return new SubscribeServerEvent(Serializer.Config.MessageResolver.GetMessageName(payloadType));
        }

        public bool IsMessageSupported<TMessage>()
        {
            return IsMessageSupported(typeof(TMessage));
        }

        public bool IsMessageSupported(Type messageType)
        {
            if (messageType == null)
                throw new ArgumentNullException(nameof(messageType));
            // Support means the type is registered in the serializer's message resolver.
            return Serializer.Config.MessageResolver.MessageTypes.Contains(messageType);
        }

        protected override void ProcessReceivedMessage(SerializationMessage receivedMsg, CancellationToken ct)
        {
            if (receivedMsg == null) throw new ArgumentNullException(nameof(receivedMsg));
            if (ct.IsCancellationRequested) return;

            // either event fired or store data
            switch (receivedMsg.Object)
            {
                // Notifications go straight to local subscribers and never reach the reply buffer,
                // so they cannot be mistaken for a command reply.
                case INotification notification:
                    _eventAggregator.PublishMessageEvent(notification);
                    break;

                // Anything else is treated as a possible reply and queued for ReadExpectedAsync.
                default:
                    // post and log drop only, if error then just continue
                    if (!_bufferBlock.Post(receivedMsg))
                        Log.Warn($"Received message {receivedMsg} discarded by the client. Buffer full.");
                    break;
            }
        }

        protected override void ProcessReceivedDatagram(SerializationMessage receivedMsg, CancellationToken ct)
        {
            if (receivedMsg == null) throw new ArgumentNullException(nameof(receivedMsg));
            if (ct.IsCancellationRequested) return;

            switch (receivedMsg.Object)
            {
                // Only background notifications are accepted over datagrams; they reach
                // subscribers the same way as stream notifications.
                case IBackgroundNotification backgroundNotification:
                    _eventAggregator.PublishMessageEvent((INotification)backgroundNotification);
                    break;

                default:
                    Log.Warn($"Datagram '{receivedMsg}' received by the client discarded as only background notifications are supported as datagrams.");
                    break;
            }
        }

        protected override void NotifyOppositeSideDisconnection()
        {
            ServerDisconnected?.Invoke(this, EventArgs.Empty);
        }

        public TEventType GetEvent<TEventType>()
            where TEventType : EventBase, new()
        {
            return _eventAggregator.GetEvent<TEventType>();
        }

        /// <summary>
        /// When WaitForCommandReply is off, no reply is read and a synthetic success status comes
        /// back, so the check below always passes; otherwise the reply must be an Ok StatusData.
        /// </summary>
        public async Task Send(IRequest request, CancellationToken ct)
        {
            await _messageSemaphore.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                var receivedMsg = await SendAndReceiveAsync(WaitForCommandReply, request, ct).ConfigureAwait(false);
                // Non-Ok StatusData has already thrown ServerCommunicationException inside
                // ReadExpectedAsync, so reaching the throw below means a non-status reply.
                if (receivedMsg.Object is StatusData statusData && statusData.StatusCode == CommunicationStatusCode.Ok)
                    return;

                throw new CommunicationException(receivedMsg.TransactionNumber, CommunicationStatusCode.InvalidMessageType,
                                                 "Received invalid message type, expected only success StatusData, got " + receivedMsg.Object.GetType().Name + ".");
            }
            finally
            {
                if (!_disposeLock.Locked) // safe since Dispose is the only other action doing DisposeLock.TryAcquire
                    _messageSemaphore.Release();
            }
        }

        /// <summary>
        /// Queries always read a reply regardless of WaitForCommandReply, since the caller needs
        /// the response object.
        /// </summary>
        public async Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken ct)
        {
            await _messageSemaphore.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                var msg = await SendAndReceiveAsync(true, request, ct).ConfigureAwait(false);
                if (msg.Object is TResponse response)
                    return response;

                throw new CommunicationException(msg.TransactionNumber, CommunicationStatusCode.InvalidMessageType,
                                                 $"Received invalid message type, expected {typeof(TResponse)}, got {msg.Object.GetType().Name}.");
            }
            finally
            {
                if (!_disposeLock.Locked) // see non-generic method
                    _messageSemaphore.Release();
            }
        }

        /// <summary>
        /// Timeout 0 makes WaitAsync return false at once when another message holds the semaphore,
        /// so a background notification is then dropped silently; other notifications wait
        /// indefinitely (-1).
        /// </summary>
        public async Task Publish<TNotification>(TNotification notification, CancellationToken ct)
            where TNotification : INotification
        {
            // only one message can be sent at a time so avoid making more awaits or dead lock risks and do not wait if transmitting a background notification
            if (!await _messageSemaphore.WaitAsync(notification is IBackgroundNotification ? 0 : -1, ct).ConfigureAwait(false))
                return;

            try
            {
                // Sent with a null TN and no reply is read, so notifications do not consume
                // transaction numbers.
                var msg = new SerializationMessage(null, notification);
                await SendMessageAsync(msg, ct).ConfigureAwait(false);
            }
            finally
            {
                if (!_disposeLock.Locked) // see non-generic method
                    _messageSemaphore.Release();
            }
        }

        // The other IMediator members of MediatR 12: commands go to Send(IRequest), notifications to Publish; streams and untyped sends are not carried.
        public Task Send<TRequest>(TRequest request, CancellationToken ct = default) where TRequest : IRequest => Send((IRequest)request, ct);
        /// <summary>
        /// Commands return Unit.Value once sent; any other object is cast to
        /// IRequest&lt;object&gt;, and an object that is neither throws InvalidCastException.
        /// </summary>
        public async Task<object> Send(object request, CancellationToken ct = default)
        {
            if (request is IRequest command)
            {
                await Send(command, ct).ConfigureAwait(false);
                return Unit.Value;
            }

            // IRequest<out TResponse> is covariant, so any query with a class response is an IRequest<object>.
            return await Send((IRequest<object>)request, ct).ConfigureAwait(false);
        }
        public Task Publish(object notification, CancellationToken ct = default) => Publish((INotification)notification, ct);
        public System.Collections.Generic.IAsyncEnumerable<TResponse> CreateStream<TResponse>(IStreamRequest<TResponse> request, CancellationToken ct = default) => throw new NotSupportedException("Stream requests are not supported.");
        public System.Collections.Generic.IAsyncEnumerable<object> CreateStream(object request, CancellationToken ct = default) => throw new NotSupportedException("Stream requests are not supported.");

        /// <summary>
        /// The TN is taken before sending, so a request that fails to send still uses up its
        /// number; when readReply is false the returned message carries that TN with
        /// StatusData.SuccessData.
        /// </summary>
        private async Task<SerializationMessage> SendAndReceiveAsync(bool readReply, [NotNull] object obj, CancellationToken ct)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            if (obj is SerializationMessage) throw new ArgumentException("Object must not be SerializationMessage, this is what it will get wrapped into.", nameof(obj));
            CheckNotDisposed();

            // transaction number (TN) being incremented here for each new object to be sent;
            // will remain unchanged if the object was re-sent etc. (i.e. everything wrapped in SerializationMessage is the same)
            var tn = Interlocked.Increment(ref _transactionNumber);

            // send request
            await SendMessageAsync(new SerializationMessage(tn, obj), ct).ConfigureAwait(false);

            // read reply
            if (readReply)
                return await ReadExpectedAsync(tn, AllowNullTnInResponse, ct).ConfigureAwait(false);

            // do not read it, serialization fake success
            return new SerializationMessage(tn, StatusData.SuccessData);
        }

        /// <summary>
        /// Drains buffered replies until one matches. Example with expectedTn 5: a reply with TN 3
        /// is logged and skipped, TN 5 is returned, and TN 7 leaves the loop and fails the TN check
        /// below. Each wait is capped by MaxReceiveTimeMs, after which ReceiveAsync throws
        /// TimeoutException.
        /// </summary>
        private async Task<SerializationMessage> ReadExpectedAsync(int expectedTn, bool allowNullTn, CancellationToken ct)
        {
            // check all read transactions
            SerializationMessage response;
            StatusData statusData;
            while (true)
            {
                // read next
                response = await _bufferBlock.ReceiveAsync(TimeSpan.FromMilliseconds(MaxReceiveTimeMs), ct).ConfigureAwait(false);
                // A null reply taken from the buffer is treated as a disconnection.
                if (response == null)
                    throw new InvalidOperationException("Client had been disconnected whilst expecting response.");

                // check the expected status is OK
                statusData = response.Object as StatusData;

                // A TN-less reply ends the wait only when TN checking is off; it is still turned
                // into a ServerCommunicationException if its status is not Ok.
                if (response.TransactionNumber == null)
                {
                    if (allowNullTn)
                    {
                        if (statusData != null && statusData.StatusCode != CommunicationStatusCode.Ok)
                            throw new ServerCommunicationException(response.TransactionNumber, statusData);

                        return response;
                    }
                    Log.Warn($"Received message data '{response.Object}' without transaction number. Skipping the message.");
                }
                else if (response.TransactionNumber < expectedTn)
                    Log.Warn($"Received message has TN {response.TransactionNumber}, expected {expectedTn}. Skipping the message.");
                else // no need to check too high TN since we use synchronous and send-response communication (exact TN must be received)
                    break;
            }
            // Only a TN above the expected one gets here with a mismatch, since lower TNs are
            // skipped inside the loop.
            if (response.TransactionNumber != expectedTn)
                throw new CommunicationException(expectedTn,
                                                 CommunicationStatusCode.InvalidTransactionNumber,
                                                 $"Expected message with TN <{expectedTn}>, got <{response.TransactionNumber}>. Data: {response.Object}");

            if (statusData != null && statusData.StatusCode != CommunicationStatusCode.Ok)
                throw new ServerCommunicationException(response.TransactionNumber, statusData);
            return response;
        }

        /// <summary>
        /// TryAcquire succeeds only on the first call, so repeated Dispose calls return at once and
        /// resources are released once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposeLock.TryAcquire()) return;
            if (disposing)
            {
                // Completing the buffer ends pending and later receives instead of leaving them to
                // wait out their timeout.
                _bufferBlock.Complete();
                _messageSemaphore.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
