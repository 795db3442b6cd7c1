/*
 * Runs the receive side of one connection and offers send methods over the same serializers. The
 * constructor builds a stream serializer and an optional datagram serializer from the factory.
 * RunToCompletionAsync starts a background loop that reads messages and hands each one to the
 * subclass; when a datagram serializer exists, it also starts a second loop for datagrams.
 * Cancelling the constructor's token, or the token passed to a send call, disposes the processor,
 * which disposes the serializers and unblocks pending reads. A faulted listening task is stored in
 * ErrorException and raised through ErrorOccurred.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Utils.Common;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;
using Utility.Messaging.Common;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Processors
{
    [PublicAPI]
    public abstract class StreamProcessor : IMessageSender, IDisposable
    {
        /// <summary>
        /// The disposed mark: Dispose tries to acquire it, and its Locked state is what
        /// CheckNotDisposed and the datagram loop read.
        /// </summary>
        private readonly SlimTryLock _disposeLock = new SlimTryLock();

        protected readonly Utils.Logger.ILogger Log;

        [NotNull]
        public Utils.Logger.ILogger RawMessagesLog
        {
            // The log lives on the stream serializer; the setter copies it to the datagram
            // serializer too, so raw traffic from both paths reaches one logger.
            get => Serializer.Log;
            set
            {
                Serializer.Log = value;
                if (DatagramSerializer != null)
                    DatagramSerializer.Log = value;
            }
        }

        /// <summary>
        /// The construction token; RunToCompletionAsync passes it to both loops, and the message
        /// loop registers Dispose on it.
        /// </summary>
        private readonly CancellationToken _ct;

        /// <summary>
        /// When true, a CommunicationException raised while reading is answered by writing an error
        /// message back on the stream.
        /// </summary>
        protected abstract bool SendErrorOnReadFailure { get; }
        protected abstract void ProcessReceivedMessage([NotNull] SerializationMessage receivedMsg, CancellationToken ct);
        protected abstract void ProcessReceivedDatagram([NotNull] SerializationMessage receivedMsg, CancellationToken ct);
        /// <summary>
        /// Called when Read returns null, which the loop treats as the other side closing; the
        /// message loop then exits.
        /// </summary>
        protected abstract void NotifyOppositeSideDisconnection();

        [NotNull]
        protected IMessageSerializerAsync Serializer { get; }

        [CanBeNull]
        protected IMessageSerializer DatagramSerializer { get; }
        
        protected StreamProcessor([NotNull] IMessageSerializerFactory serializerFactory, [NotNull] Stream stream,
            ISerialPort serialPort, IDatagramService datagramService, CancellationToken ct)
        {
            if (serializerFactory == null)
                throw new ArgumentNullException(nameof(serializerFactory));
            Log = Utils.Logger.LogManager.GetLogger(GetType());
            (IMessageSerializerAsync, IMessageSerializer) serializers = 
                serializerFactory.CreateBoth(stream, serialPort, datagramService);
            // Item1 serves the stream; Item2 is the datagram serializer and may be null when the
            // factory creates none.
            IMessageSerializerAsync tcpSerializer = serializers.Item1;
            IMessageSerializer datagramSerializer = serializers.Item2;
            Serializer = tcpSerializer;
            DatagramSerializer = datagramSerializer;
            if (datagramSerializer != null)
                Log.Info("Created datagram serializer.");
            _ct = ct;
        }

        public Task RunToCompletionAsync()
        {
            // Task.Run receives _ct, so if it is already cancelled the loop never runs.
            // ContinueWith calls OnListeningStopped on every outcome, but that method acts only on
            // a fault.
            return Task.Run(() => RunMessageListeningLoop(Serializer, DatagramSerializer, _ct), _ct)
                .ContinueWith(OnListeningStopped);
        }

        private void RunDatagramListeningLoop([NotNull] IMessageSerializer datagramSerializer, CancellationToken ct)
        {
            // The datagram loop stops on cancellation, after Dispose, or when Read returns null.
            while (!ct.IsCancellationRequested && !_disposeLock.Locked)
            {
                try
                {
                    SerializationMessage receivedMsg = datagramSerializer.Read();
                    if (receivedMsg == null)
                        break;
                    ProcessReceivedDatagram(receivedMsg, ct);
                }
                catch (SocketException)
                {
                    // When socket is disposed while in call to Receive(), a SocketException is thrown.
                    Log.Info("Socket interrupted because it was disposed to cancel the listening thread.");
                    break;
                }
                catch (ObjectDisposedException) when (ct.IsCancellationRequested || _disposeLock.Locked)
                {
                    //Somewhere a ObjectDisposedException is throw wrapped in a IOException so we have to spell it out here.
                    Log.Info("Datagram Serializer disposed to cancel the datagram listening thread.");
                    break;
                }
                catch (Exception ex)
                {
                    Log.Warn("Unexpected error when reading/processing received datagram.", ex);
                    // Any other exception is logged, and the loop reads the next datagram, so one
                    // bad datagram does not stop listening.
                    continue;
                }
            }
            Log.Info("Exited the datagram listening loop.");
        }

        private void RunMessageListeningLoop([NotNull] IMessageSerializerAsync serializer,
            [CanBeNull] IMessageSerializer datagramSerializer, CancellationToken ct)
        {
            // Cancellation disposes the serializers, which interrupts a blocking Read; the
            // registration is removed when the loop ends.
            using (ct.Register(Dispose))
            {
                if (datagramSerializer != null)
                    Task.Run(() => RunDatagramListeningLoop(datagramSerializer, ct), ct);
                while (!ct.IsCancellationRequested)
                {
                    // sendError starts from SendErrorOnReadFailure and is cleared once Read
                    // returns a message. An error reply is therefore written only when reading
                    // fails, not when ProcessReceivedMessage throws.
                    bool sendError = SendErrorOnReadFailure;
                    // Exceptions not matched by the catches below leave the loop, fault the task
                    // and reach OnListeningStopped.
                    try
                    {
                        SerializationMessage receivedMsg = serializer.Read();
                        if (receivedMsg == null)
                        {
                            NotifyOppositeSideDisconnection();
                            break;
                        }
                        sendError = false;
                        ProcessReceivedMessage(receivedMsg, ct);
                    }
                    catch (CommunicationException ex)
                    {
                        Log.Warn("Error when reading/processing received message.", ex);
                        // ReSharper disable once InvertIf
                        if (sendError)
                        {
                            // The exception becomes a reply through the SerializationMessage
                            // constructor. A failure while writing that reply is only logged, and
                            // the loop goes on reading.
                            SerializationMessage errorMessage = new SerializationMessage(ex);
                            try
                            {
                                serializer.Write(errorMessage);
                            }
                            catch (Exception sex)
                            {
                                Log.Fatal("When sending error reply, error occurred.", sex);
                            }
                        }
                    }
                    catch (IOException ex) when (ex.InnerException is SocketException sEx &&
                                                 sEx.SocketErrorCode == SocketError.Interrupted ||
                                                 ex.HResult == -2147023901)
                    {
                        //System.IO.IOException: Unable to read data from the transport connection: A blocking operation was interrupted by a call to WSACancelBlockingCall.
                        // When socket is disposed while in call to Receive(), a SocketException is thrown.
                        // The IOException (-2147023901) should not actually happen since the transport is not supposed to be included in the serializer (but it is).
                        // IOException will also not happen with the stream class.
                        Log.Info("Read interrupted because it was disposed to cancel the listening thread.");
                        break;
                    }
                    catch (ObjectDisposedException) when (ct.IsCancellationRequested)
                    {
                        //Somewhere a ObjectDisposedException is throw wrapped in a IOException so we have to spell it out here.
                        Log.Info("Serializer disposed to cancel the listening thread.");
                        break;
                    }
                    //Unfortunately TCP does not notify us when connection is closed, so we have only one way
                    // to know it, and that's trying to read (or write) when there is actually nothing to read.
                }
                Log.Info("Exited the message listening loop.");
            }
        }

        private void OnListeningStopped([NotNull] Task acceptingTask)
        {
            if (acceptingTask == null)
                throw new ArgumentNullException(nameof(acceptingTask));
            // Only a faulted task is reported; a cancelled or normal exit leaves ErrorException
            // and the event untouched. InnerException takes the first exception out of the task's
            // AggregateException.
            if (acceptingTask.IsFaulted)
            {
                Log.Fatal("Listening thread unexpected exception. Listening ABORTED.", acceptingTask.Exception?.InnerException);
                ErrorException = acceptingTask.Exception?.InnerException;
                ErrorOccurred?.Invoke(this, EventArgs.Empty);
            }
        }

        [PublicAPI]
        public async Task SendMessageAsync([NotNull] SerializationMessage message, CancellationToken ct)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            CheckNotDisposed();
            // Cancelling ct during the await disposes the whole processor, not just this write, so
            // later sends throw ObjectDisposedException.
            using (ct.Register(Dispose))
            {
                await Serializer.WriteAsync(message).ConfigureAwait(false);
            }
        }

        /// <exception cref="TimeoutException">If write timeout occurs.</exception>
        [PublicAPI]
        public void SendMessage([NotNull] SerializationMessage message, CancellationToken ct, bool trySendDatagram = false)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            CheckNotDisposed();
            using (ct.Register(Dispose))
            {
                // With trySendDatagram set and a datagram serializer present, the message goes
                // only by datagram; otherwise it is written on the stream serializer.
                if (trySendDatagram && DatagramSerializer != null)
                {
                    DatagramSerializer.Write(message);
                    return;
                }
                Serializer.Write(message);
            }
        }

        [CanBeNull]
        public Exception ErrorException { get; private set; }

        public event EventHandler ErrorOccurred;

        private void CheckNotDisposed()
        {
            if (_disposeLock.Locked)
                throw new ObjectDisposedException(GetType().Name);
        }

        protected virtual void Dispose(bool disposing)
        {
            // When TryAcquire fails, Dispose returns without touching the serializers.
            if (!_disposeLock.TryAcquire())
                return;
            if (disposing)
            {
                Serializer.Dispose();
                DatagramSerializer?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
