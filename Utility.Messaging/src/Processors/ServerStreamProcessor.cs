/*
 * Runs the server end of a message stream: client commands and queries are dispatched through
 * MediatR and answered on the same stream, while server events published on a Prism event
 * aggregator are pushed to the client. Requests implementing IServerMessage go to a
 * ServerProcessorMediator built around this processor, and all other requests go to the injected
 * mediator. Mandatory notifications pass one at a time through a single-slot semaphore. Background
 * notifications use a try-lock and are dropped while another is being sent. Dispose takes the
 * dispose lock once, and every notification handler checks that lock before sending.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Prism.Events;

using MediatR;

using Utils.Common;
using GalriNor.Types.Utilities;

using Utility.Messaging.Common;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;
using Utility.Messaging.Utilities;

namespace Utility.Messaging.Processors
{
    // 'Send' is server to client sent message.

    internal class ServerStreamProcessor : StreamProcessor, IServerEventSubscriber
    {
        private readonly IMediator _mediator;
        /// <summary>
        /// Serves requests that implement IServerMessage; it is created in the constructor and
        /// given this processor.
        /// </summary>
        private readonly IMediator _serverMediator;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Acquired only by Dispose and never released, so Locked stays true once disposal has
        /// started; the notification handlers check it before sending.
        /// </summary>
        private readonly SlimTryLock _disposeLock = new SlimTryLock();

        private readonly CancellationToken _ct;

        /// <summary>
        /// The single slot allows only one mandatory notification write at a time; a waiting
        /// handler gives up after 50 ms.
        /// </summary>
        private readonly SemaphoreSlim _mandatoryNotificationSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Background notifications only try this lock, so one that arrives while another is being
        /// sent is dropped rather than queued.
        /// </summary>
        private readonly SlimTryLock _backgroundNotificationLock = new SlimTryLock();

        /// <summary>
        /// Type name of the last failed request. Repeated failures of the same type are logged only
        /// once, until a success sets this back to null.
        /// </summary>
        private string _lastFaultedRequestName;

        protected override bool SendErrorOnReadFailure { get { return true; } }

        internal ServerStreamProcessor(IMessageSerializerFactory serializerFactory, Stream stream, IMediator mediator, IEventAggregator eventAggregator, 
                                       ISerialPort serialPort, IDatagramService datagramService, CancellationToken ct)
            : base (serializerFactory, stream, serialPort, datagramService, ct)
        {
            if (mediator == null)
                throw new ArgumentNullException(nameof(mediator));

            if (eventAggregator == null)
                throw new ArgumentNullException(nameof(eventAggregator));

            _mediator = mediator;
            _serverMediator = new ServerProcessorMediator(serializerFactory, this);
            _eventAggregator = eventAggregator;

            _ct = ct;

            // Called last, after every field is assigned, because the serializer is handed this
            // instance.
            Serializer.InitializeForServer(this);
        }

        private static bool IsBackgroundNotification(Type eventType)
        {
            if (eventType == null)
                throw new ArgumentNullException(nameof(eventType));

            // Returns true for IBackgroundNotification itself and for any type assignable to it.
            return typeof(IBackgroundNotification).GetTypeInfo().IsAssignableFrom(eventType.GetTypeInfo());
        }

        public void ReSubscribeServerEvent(Type eventType)
        {
            if (eventType == null)
                throw new ArgumentNullException(nameof(eventType));

            // Unsubscribes first and then subscribes again, using the same background test as
            // UnSubscribeServerEvent to pick the matching handler.
            UnSubscribeServerEvent(eventType);

            if (IsBackgroundNotification(eventType))
            {
                // Background notifications are delivered on a Prism background thread. Mandatory
                // ones below use PublisherThread and so start on the publisher's thread.
                _eventAggregator.SubscribeMessageType(eventType, new Action<IBackgroundNotification>(OnServerBackgroundEventReceived), ThreadOption.BackgroundThread, false);
                Log.Debug($"Registered '{eventType.Name}' background event notification.");
            }
            else
            {
                _eventAggregator.SubscribeMessageType(eventType, new Action<INotification>(OnServerEventReceived), ThreadOption.PublisherThread, false);
                Log.Debug($"Registered '{eventType.Name}' event notification.");
            }
        }

        public void UnSubscribeServerEvent(Type eventType)
        {
            if (eventType == null)
                throw new ArgumentNullException(nameof(eventType));

            if (IsBackgroundNotification(eventType))
                _eventAggregator.UnsubscribeMessageType(eventType, new Action<IBackgroundNotification>(OnServerBackgroundEventReceived));
            else
                _eventAggregator.UnsubscribeMessageType(eventType, new Action<INotification>(OnServerEventReceived));
        }

        public void ReSubscribeServerEvent<TNotification>() where TNotification : INotification
        {
            ReSubscribeServerEvent(typeof(TNotification));
        }
        public void UnSubscribeServerEvent<TNotification>() where TNotification : INotification
        {
            UnSubscribeServerEvent(typeof(TNotification));
        }

        /// <summary>
        /// async void, so no caller can observe failures; every exception is caught and logged here
        /// instead.
        /// </summary>
        private async void OnServerEventReceived(INotification notification)
        {
            var acquired = false;
            try
            {
                if (notification == null)
                {
                    Log.Info("Null event notifications are ignored by the server.");
                    return;
                }

                // A background type that reaches this handler is skipped, because background
                // events are sent only by OnServerBackgroundEventReceived.
                if (notification is IBackgroundNotification)
                {
                    // Any class implementing IBackgroundNotification must be subscribed/processed separately since there can be one only - latest - background event notification that can
                    // be sent to the client at one time anyway.
                    Log.Warn($"Notification {notification.GetType().Name} is background, not mandatory. Skipping.");
                    return;
                }

                if (_disposeLock.Locked || _ct.IsCancellationRequested)
                {
                    // Forget about sending any messages as the processor is no longer valid/processing/anything.
                    return;
                }

                // Waits at most 50 ms for the previous mandatory write to finish; on timeout this
                // notification is logged and lost. If _ct is cancelled during the wait, the thrown
                // exception ends up in the catch below.
                if (!await _mandatoryNotificationSemaphore.WaitAsync(50, _ct).ConfigureAwait(false))
                {
                    Log.Error($"Mandatory event notification {notification.GetType().Name} could not be sent to output because previous write has not finished yet.");
                    return;
                }
                // Set only after a successful wait, so the finally block never releases a slot
                // this call does not hold.
                acquired = true;

                // Checked again because Dispose or cancellation may have happened during the wait.
                if (_disposeLock.Locked || _ct.IsCancellationRequested)
                {
                    // Forget about sending any messages as the processor is no longer valid/processing/anything.
                    return;
                }

                // Built with a null first argument, unlike responses, which are derived from the
                // request through CreateNewWithTn.
                var msg = new SerializationMessage(null, notification);
                await SendMessageAsync(msg, _ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("Mandatory event notification " + notification?.GetType().Name + " could not be sent to output: " + ex.GetType().Name + " " + ex.Message);
            }
            finally
            {
                // The release is skipped once disposal has begun, because Dispose disposes this
                // semaphore.
                if (acquired && !_disposeLock.Locked)
                    _mandatoryNotificationSemaphore.Release();
            }
        }

        private void OnServerBackgroundEventReceived(IBackgroundNotification backgroundNotification)
        {
            if (backgroundNotification == null)
            {
                Log.Info("Null event notifications are ignored by the server.");
                return;
            }

            if (_disposeLock.Locked || _ct.IsCancellationRequested)
            {
                // Forget about sending any messages as the processor is no longer valid/processing/anything.
                return;
            }

            // TryAcquireWithUnLocker returns null when another send holds the lock. using accepts
            // null and disposes nothing in that case; otherwise disposing the unlocker frees the
            // lock after the send.
            using (var backgroundEventLocker = _backgroundNotificationLock.TryAcquireWithUnLocker())
            {
                try
                {
                    if (backgroundEventLocker == null)
                    {
                        // If if there was a skip because another message sending was in process then it doesn't matter - the client will get the previous background event
                        // which will be too old or the next arrived event. The only way the client can miss the "latest" since you are essentially dealing with a lock(timeout==0)
                        // + overwrite of the last unsent message - you can't know when the client gets the latest background notification for sure - e.g. the client may request
                        // a new background event from time to time.
                        return;
                    }

                    // Sent synchronously on the background thread. Failures are logged as
                    // warnings, not errors, since a newer background event can replace this one.
                    SendMessage(new SerializationMessage(null, backgroundNotification), _ct, true);
                }
                catch (Exception ex)
                {
                    Log.Warn("Background event notification could not be sent to output: " + ex.GetType().Name + " " + ex.Message);
                }
            }
        }

        protected override void ProcessReceivedMessage(SerializationMessage receivedMsg, CancellationToken ct)
        {
            if (receivedMsg == null)
                throw new ArgumentNullException(nameof(receivedMsg));

            if (ct.IsCancellationRequested)
                return;

            // Typed commands and queries have been generated from the phone - handle locally.
            if (receivedMsg.Object is IRequest command)
            {
                HandleCommand(receivedMsg, command, ct);
            }
            else if (receivedMsg.Object is IBaseRequest query)
            {
                HandleQuery(receivedMsg, query, ct);
            }
            else if (receivedMsg.Object is INotification notification)
            {
                Log.Warn($"Received '{notification.GetType().Name}' notification. Server does not support any notification messages received from the client. Client should not send any.");
            }
            else
            {
                // A message that is none of the three kinds is reported through a
                // CommunicationException with MessageTypeNotSupported.
                throw new CommunicationException(null, CommunicationStatusCode.MessageTypeNotSupported,
                                                    string.Format("Received unknown message '{0}': {1}", receivedMsg.Object.GetType().Name, receivedMsg.Object));
            }
        }

        protected override void ProcessReceivedDatagram(SerializationMessage receivedMsg, CancellationToken ct)
        {
            // Datagrams are only logged; nothing is processed or answered.
            Log.Warn(string.Format("Datagram '{0}' received by the server discarded as server does not support any datagrams.", receivedMsg));
        }

        protected override void NotifyOppositeSideDisconnection()
        {
        }

        private void HandleCommand(SerializationMessage requestMsg, IRequest request, CancellationToken ct)
        {
            if (requestMsg == null)
                throw new ArgumentNullException(nameof(requestMsg));

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            SerializationMessage respondMsg;
            // IServerMessage requests are handled inside this processor by the server mediator;
            // all others go to the application's mediator.
            var mediator = request is IServerMessage ? _serverMediator : _mediator;
            try
            {
                // Blocks until the handler finishes. A handler failure arrives wrapped in an
                // AggregateException, which ProcessMediatorError unwraps through InnerException.
                // Success answers with StatusData.SuccessData.
                mediator.Send(request, ct).Wait(ct);
                respondMsg = requestMsg.CreateNewWithTn(StatusData.SuccessData);
                // A success resets duplicate-failure logging, so the next failure of any type is
                // logged again.
                _lastFaultedRequestName = null;
            }
            catch (Exception ex)
            {
                respondMsg = ProcessMediatorError(requestMsg, request, ex);
            }
            // A response is sent in every case, either success or a fault status, so the client
            // always gets a reply.
            SendMessage(respondMsg, ct, false);
        }

        private void HandleQuery(SerializationMessage requestMsg, IBaseRequest baseRequest, CancellationToken ct)
        {
            if (requestMsg == null)
                throw new ArgumentNullException(nameof(requestMsg));

            if (baseRequest == null)
                throw new ArgumentNullException(nameof(baseRequest));

            SerializationMessage respondMsg;
            var mediator = baseRequest is IServerMessage ? _serverMediator : _mediator;
            // Declared dynamic so a response of any type can be passed to CreateNewWithTn and
            // tested for IDisposable. It stays null if Send throws.
            dynamic response = null;
            try
            {
                // The untyped Send serves any IRequest<TResponse>, which the non-generic IBaseRequest
                // does not expose.
                response = mediator.Send((object)baseRequest, ct).Result;
                if (response != null)
                {
                    respondMsg = requestMsg.CreateNewWithTn(response);
                }
                else
                {
                    // A null query result becomes a QueryReturnedNullFault status with an
                    // explanation, because a null response is not allowed.
                    respondMsg = requestMsg.CreateNewWithTn(new StatusData(CommunicationStatusCode.QueryReturnedNullFault,
                                                                           string.Format("Query '{0}' returned null which is not allowed in the current messaging model. ", baseRequest) +
                                                                           "Modify the handler to return non-null results."));
                }
                _lastFaultedRequestName = null;
            }
            catch (Exception ex)
            {
                respondMsg = ProcessMediatorError(requestMsg, baseRequest, ex);
            }
            try
            {
                SendMessage(respondMsg, ct, false);
            }
            finally
            {
                // Runs even if sending throws, so a disposable response is released only after its
                // serialization was attempted.
                if (response is IDisposable disposableReponse)
                {
                    Log.Debug($"Disposing Server Query Response: {response}");
                    disposableReponse.Dispose();
                }
            }
        }

        private SerializationMessage ProcessMediatorError(SerializationMessage requestMsg, object request, Exception ex)
        {
            if (requestMsg == null)
                throw new ArgumentNullException(nameof(requestMsg));

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (ex == null)
                throw new ArgumentNullException(nameof(ex));

            // Unwraps one level. For example, AggregateException(InvalidOperationException) yields
            // the InvalidOperationException, and its own InnerException then decides the status
            // code.
            var exception = ex.InnerException ?? ex;
            var requestName = request.GetType().Name;
            // Example: if QueryA fails twice in a row, only the first failure is logged. If QueryB
            // fails in between, each of the three failures is logged.
            if (_lastFaultedRequestName != requestName)
            {
                Log.Warn("Failed to execute the '" + request.GetType().Name + "' command/query.", exception);
                _lastFaultedRequestName = requestName;
            }

            var status = ExceptionTypeToStatusCode(exception);
            // The exception message goes to the client inside StatusData, answering the request
            // through CreateNewWithTn.
            var respondMsg = requestMsg.CreateNewWithTn(new StatusData(status, exception.Message));
            return respondMsg;
        }

        private static CommunicationStatusCode ExceptionTypeToStatusCode(Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException(nameof(ex));

            CommunicationStatusCode status;
            // UserInteractionRequiredException is tested first, so it maps to
            // UserInteractionRequiredFault whatever its base type is.
            if (ex is UserInteractionRequiredException)
            {
                status = CommunicationStatusCode.UserInteractionRequiredFault;
            }
            else if (ex is InvalidOperationException)
            {
                // An InvalidOperationException that has an inner exception maps to
                // MissingExecutionHandlerFault; without one it maps to
                // InvalidOperationFaultWhenExecuting. Every other exception maps to
                // FaultExceptionWhenExecuting.
                if (ex.InnerException != null)
                    status = CommunicationStatusCode.MissingExecutionHandlerFault;
                else
                    status = CommunicationStatusCode.InvalidOperationFaultWhenExecuting;
            }
            else
                status = CommunicationStatusCode.FaultExceptionWhenExecuting;
            return status;
        }

        protected override void Dispose(bool disposing)
        {
            // TryAcquire succeeds only once, so a second Dispose call returns here and the
            // semaphore and base are disposed only once.
            if (!_disposeLock.TryAcquire())
                return;

            // Disposed before the base. A handler still holding the slot sees _disposeLock.Locked
            // and skips Release.
            _mandatoryNotificationSemaphore.Dispose();

            base.Dispose(disposing);
        }
    }
}
