/*
 * Builds one protocol configuration from the MessageSerializerType given to the constructor, then
 * creates the serializers of each connection from it. Create picks the stream serializer by the
 * runtime type of Config rather than by SerializerType, so the configuration object made in the
 * constructor decides which serializer and mapper are used. CreateBoth pairs that stream
 * serializer with a datagram serializer, which exists only for the two JSON API configurations and
 * only when a datagram service is given. Line-based device protocols get a serializer that reads
 * from the serial port when one is passed, and a plain text serializer on the stream otherwise.
 */
using System;
using System.IO;
using Utility.Messaging.Common;
using Utility.Messaging.Protocols.DoliBinary;
using Utility.Messaging.Protocols.Epsilon3590Vhr;
using Utility.Messaging.Protocols.Generic;
using Utility.Messaging.Protocols.HeController;
using Utility.Messaging.Protocols.HpVideo;
using Utility.Messaging.Protocols.JsonApi;
using Utility.Messaging.Protocols.MercuryRt;
using Utility.Messaging.Protocols.PixConnect;
using Utility.Messaging.Protocols.ZP500N;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;
using DorriRoPulseGen = Utility.Messaging.Protocols.DorriRoDevices.PulseGen;

namespace Utility.Messaging.Protocols.Common
{
    /// <summary>
    /// The protocols this assembly speaks; Text and Binary are the JSON API, the others are devices.
    /// </summary>
    public enum MessageSerializerType
    {
        Text,
        Binary,
        Generic,
        Zp500N,
        MercuryRt,
        HpVideo,
        DoliBinary,
        Epsilon3590Vhr,
        HeController,
        PixConnect,
        DorriRoPulseGen
    }

    /// <summary>
    /// Holds one configuration of the chosen protocol (its settings may be changed until a
    /// connection is made) and creates the serializers of each connection from it.
    /// </summary>
    public class DefaultMessageSerializerFactory : IMessageSerializerFactory
    {
        /// <summary>
        /// Kept as given; Config is the value the serializers actually follow.
        /// </summary>
        public MessageSerializerType SerializerType { get; }

        public ProtocolConfiguration Config { get; }

        /// <param name="apiMessageResolver">The messages of the JSON API (Text and Binary only).</param>
        public DefaultMessageSerializerFactory(MessageSerializerType serializerType, IReadOnlyMessageTypeResolver apiMessageResolver = null)
        {
            SerializerType = serializerType;
            // Text and Binary throw ArgumentNullException without a resolver; every other type
            // ignores it. Device protocols start from fixed defaults, e.g. Generic with a CR LF
            // delimiter, Zp500N with ThreeDotTwo and HpVideo with extension and transversal strain
            // outputs. A value outside the listed members, such as an integer cast to the enum,
            // reaches the discard arm and throws ArgumentOutOfRangeException.
            Config = serializerType switch
            {
                MessageSerializerType.Text => new TextJsonConfiguration(apiMessageResolver ?? throw new ArgumentNullException(nameof(apiMessageResolver))),
                MessageSerializerType.Binary => new BinaryJsonConfiguration(apiMessageResolver ?? throw new ArgumentNullException(nameof(apiMessageResolver))),
                MessageSerializerType.Generic => new GenericTextConfiguration(TextMessageDelimiter.CarriageReturnLineFeed),
                MessageSerializerType.Zp500N => new Zp500NConfiguration(Zp500NNumericFormat.ThreeDotTwo),
                MessageSerializerType.MercuryRt => new MercuryRtConfiguration(),
                MessageSerializerType.HpVideo => new HpVideoConfiguration(HpVideoOutputFlags.ExtensionMm | HpVideoOutputFlags.TransversalStrain),
                MessageSerializerType.DoliBinary => new DoliBinaryConfiguration(DoliBinaryEncoderType.OnlyDiffValues),
                MessageSerializerType.Epsilon3590Vhr => new Epsilon3590VhrConfiguration(),
                MessageSerializerType.HeController => new HeControllerConfiguration(),
                MessageSerializerType.PixConnect => new PixConnectConfiguration(),
                MessageSerializerType.DorriRoPulseGen => new DorriRoPulseGen.PulseGenConfiguration(),
                _ => throw new ArgumentOutOfRangeException(nameof(serializerType), serializerType, null)
            };
        }

        public (IMessageSerializerAsync, IMessageSerializer) CreateBoth(Stream stream, ISerialPort serialPort, IDatagramService datagramService)
        {
            // The stream serializer is built first, so a null stream throws before any datagram
            // serializer exists. A null datagram service gives null as the second item, and so
            // does a non-null one for any protocol other than the JSON API.
            return (Create(stream, serialPort), datagramService == null ? null : CreateDatagramSerializer(datagramService));
        }

        /// <summary>
        /// Only the JSON API has a datagram side channel; the others send everything on the stream.
        /// </summary>
        private IMessageSerializer CreateDatagramSerializer(IDatagramService datagramService)
        {
            // Same type dispatch as Create; here an unmatched configuration is not an error but
            // means no datagram channel.
            switch (Config)
            {
                case TextJsonConfiguration text:
                    // The mapper is built around the same configuration object as the stream
                    // serializer's, so both sides map messages alike.
                    return new TextMessageDatagramSerializer(datagramService, new JsonTextMessageMapper(text));
                case BinaryJsonConfiguration binary:
                    return new BsonMessageDatagramSerializer(datagramService, binary);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The serial line readers (PixConnect, Epsilon, HE Controller) read lines from the port
        /// itself; on a stream without a port their lines are read from the stream.
        /// </summary>
        public IMessageSerializerAsync Create(Stream stream, ISerialPort serialPort)
        {
            // Only the stream is required; serialPort may be null and then selects the stream-only
            // serializers below.
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // Each arm builds a fresh mapper per call, so connections created from one factory
            // share the configuration object but not mappers.
            switch (Config)
            {
                case TextJsonConfiguration text:
                    return new TextMessageSerializer(stream, new JsonTextMessageMapper(text));
                case BinaryJsonConfiguration binary:
                    return new BsonMessageSerializer(stream, binary);
                case Zp500NConfiguration zp500N:
                    // Zp500N reuses the generic text mapper, fed with its own configuration.
                    return new Zp500NMessageSerializer(zp500N, stream, new GenericTextMessageMapper(zp500N));
                case MercuryRtConfiguration mercuryRt:
                    return new TextMessageSerializer(stream, new MercuryRtMessageMapper(mercuryRt));
                case GenericTextConfiguration generic:
                    return new TextMessageSerializer(stream, new GenericTextMessageMapper(generic));
                case HpVideoConfiguration hpVideo:
                    // HpVideo hands the serializer the one-character messages listed by
                    // HpVideoConfiguration together with its mapper.
                    return new OneCharMessageSerializer(HpVideoConfiguration.KnownOneCharMessages, stream, new HpVideoMessageMapper(hpVideo));
                case DoliBinaryConfiguration doli:
                    return new DoliBinaryMessageSerializer(doli, stream);
                case Epsilon3590VhrConfiguration epsilon:
                    return LineSerializer(stream, serialPort, new Epsilon3590VhrMessageMapper(epsilon));
                case HeControllerConfiguration heController:
                    return LineSerializer(stream, serialPort, new HeControllerMessageMapper(heController));
                case PixConnectConfiguration pixConnect:
                    var pixMapper = new PixConnectMessageMapper(pixConnect);
                    // Same port-or-stream choice as LineSerializer, but with a PixConnect-specific
                    // serializer on the port side.
                    return serialPort != null ? new PixConnectMessageSerializer(stream, pixMapper, serialPort) : new TextMessageSerializer(stream, pixMapper);
                case DorriRoPulseGen.PulseGenConfiguration dorriRoPulseGen:
                    return new TextMessageSerializer(stream, new DorriRoPulseGen.PulseGenMessageMapper(dorriRoPulseGen));
                default:
                    // Reached only for a ProtocolConfiguration type none of the arms above match.
                    throw new NotSupportedException($"No serializer for {Config.GetType().Name}.");
            }
        }

        /// <summary>
        /// Shared by Epsilon and HE Controller: a non-null port selects the CR-delimited
        /// serializer, null selects the plain stream text serializer.
        /// </summary>
        private static IMessageSerializerAsync LineSerializer(Stream stream, ISerialPort serialPort, ITextMessageMapper mapper)
        {
            return serialPort != null ? new CrDelimiterMessageSerializer(stream, mapper, serialPort) : new TextMessageSerializer(stream, mapper);
        }
    }
}
