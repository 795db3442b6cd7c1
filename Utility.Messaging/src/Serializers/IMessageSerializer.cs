using System;
using JetBrains.Annotations;
using Nito.AsyncEx;
using Utility.Messaging.Processors;

namespace Utility.Messaging.Serializers
{
    /// <summary>
    /// Client and server serializer manages updates to <see cref="IMessageSerializerAsync.NewLine"/> itself.
    /// </summary>
    [PublicAPI]
    public interface IMessageSerializer : IReadonlyMessageSerializer, IDisposable
    {
        /// <summary>
        /// Called once on the server side, before reading starts, so that event subscriptions can
        /// be routed.
        /// </summary>
        void InitializeForServer([NotNull] IServerEventSubscriber eventSubscriber);
        
        //Meant to be executed in background thread (it's blocking), so there is no Async/Await methods.
        /// <exception cref="UnsolicitedMessageException">If message is not supported so it's and unsolicited one.</exception>
        /// <exception cref="ProtocolException">When transaction numbers does not match or duplicate.</exception>
        /// <exception cref="AmbiguousMatchException">When multiple messages match the given name.</exception>
        /// <exception cref="InvalidConstructedMessageException">The message could not be constructed, e.g. missing Data Contract.</exception>
        /// <exception cref="IOException">Unexpected end of stream.</exception>
        /// <exception cref="IOException">When ReadTimeout occurs</exception>
        /// <exception cref="InvalidObjectMemberTypeException">When control message object deserialization failed.</exception>
        [CanBeNull]
        SerializationMessage Read();

        /// <exception cref="UnsolicitedMessageException">If message is not supported.</exception>
        /// <exception cref="ProtocolException">When transaction numbers does not match or duplicate.</exception>
        /// <exception cref="MessageTypeCouldNotBeResolvedException">Message name cannot be resolved for the given request/response/event type.</exception>
        /// <exception cref="IOException">If connection is closed.</exception>
        /// <exception cref="IOException">When WriteTimeout occurs.</exception>
        void Write([NotNull] SerializationMessage message);
    }

    /// <summary>
    /// Client and server serializer manages updates to <see cref="IMessageSerializerAsync.NewLine"/> itself.
    /// </summary>
    [PublicAPI]
    public interface IMessageSerializerAsync : IMessageSerializer
    {
        /// <exception cref="UnsolicitedMessageException">If message is not supported so it's and unsolicited one.</exception>
        /// <exception cref="ProtocolException">When transaction numbers does not match or duplicate.</exception>
        /// <exception cref="AmbiguousMatchException">When multiple messages match the given name.</exception>
        /// <exception cref="InvalidConstructedMessageException">The message could not be constructed, e.g. missing Data Contract.</exception>
        /// <exception cref="IOException">Unexpected end of stream.</exception>
        /// <exception cref="InvalidObjectMemberTypeException">When control message object deserialization failed.</exception>
        [NotNull]
        [ItemCanBeNull]
        System.Threading.Tasks.Task<SerializationMessage> ReadAsync();

        /// <exception cref="UnsolicitedMessageException">If message is not supported.</exception>
        /// <exception cref="ProtocolException">When transaction numbers does not match or duplicate.</exception>
        /// <exception cref="MessageTypeCouldNotBeResolvedException">Message name cannot be resolved for the given request/response/event type.</exception>
        /// <exception cref="IOException">If connection is closed.</exception>
        [NotNull]
        System.Threading.Tasks.Task WriteAsync([NotNull] SerializationMessage message);
    }

    /// <summary>
    /// Everything is a factory method to let serializer be procedure.
    /// </summary>
    [PublicAPI]
    public interface IMessageSerializerFactory
    {
        /// <summary>
        /// Serializers made here report the same Config, so callers can check the format, such as
        /// IsBinary, before reading output.
        /// </summary>
        [NotNull]
        Common.ProtocolConfiguration Config { get; }

        (IMessageSerializerAsync, IMessageSerializer) CreateBoth(System.IO.Stream stream, Serial.ISerialPort serialPort, Common.IDatagramService datagramService);
        /// <summary>
        /// The serial port may be null for stream-only use, as MessageLister does with a memory
        /// stream.
        /// </summary>
        IMessageSerializerAsync Create([NotNull] System.IO.Stream stream, Serial.ISerialPort serialPort);
    }

    [PublicAPI]
    public interface IReadonlyMessageSerializer
    {
        /// <summary>
        /// Set at runtime through RawMessagesLog, so an implementation must allow the logger to be
        /// replaced while running.
        /// </summary>
        [NotNull]
        Utils.Logger.ILogger Log { get; set; }

        [NotNull]
        Common.ProtocolConfiguration Config { get; }
    }
}
