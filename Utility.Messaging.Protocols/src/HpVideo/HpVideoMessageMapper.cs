/*
 * Converts between protocol text strings and message objects. An incoming string of length one is
 * looked up as a single-character command, a longer string goes to the values parser, and an empty
 * string yields null. Unknown characters and unparsable values also yield null rather than an
 * exception. Outgoing messages become their single character, or a value string formatted with the
 * configuration's output flags; StatusData yields null, and any other type raises a
 * CommunicationException. The resolver factory uses the same characters the mapper writes, so both
 * directions must be changed together when a command is added.
 */
using JetBrains.Annotations;
using System;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;
using Utils.Logger;

namespace Utility.Messaging.Protocols.HpVideo
{
    public class HpVideoMessageMapper : ITextMessageMapper
    {
        /// <summary>
        /// Shared by all instances and also handed to the value formatter, so formatting problems
        /// are logged under this class.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof (HpVideoMessageMapper));

        /// <summary>
        /// Kept as the concrete type so MapMessageToString can read OutputFlags; Config returns the
        /// same object through the base type.
        /// </summary>
        public HpVideoConfiguration ConcreteConfig { get; }

        public TextProtocolConfiguration Config => ConcreteConfig;

        internal HpVideoMessageMapper(HpVideoConfiguration config)
        {
            ConcreteConfig = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Each command is registered under a one-character string taken from the enum. Value
        /// messages have no command character, so they get a word name instead. Only
        /// StopMeasuring1's character is registered for the stop type, so StopMeasuring0 does not
        /// resolve by name.
        /// </summary>
        internal static IMessageTypeResolver CreateMessageResolver()
        {
            var messageResolver = new MessageTypeResolver(false);

            messageResolver.AddMessageType(typeof(HpVideoSearchTargets), ((char) HpVideoOneCharMessageName.SearchTargets).ToString());
            messageResolver.AddMessageType(typeof(HpVideoSetTargetsManually), ((char)HpVideoOneCharMessageName.SetTargetsManually).ToString());
            messageResolver.AddMessageType(typeof(HpVideoTargetsSetManually), ((char)HpVideoOneCharMessageName.TargetsSetManually).ToString());
            messageResolver.AddMessageType(typeof(HpVideoStartMeasuring), ((char)HpVideoOneCharMessageName.StartMeasuring).ToString());
            messageResolver.AddMessageType(typeof(HpVideoStopMeasuring), ((char)HpVideoOneCharMessageName.StopMeasuring1).ToString());
            messageResolver.AddMessageType(typeof(HpVideoRequestValues), ((char)HpVideoOneCharMessageName.RequestValues).ToString());
            messageResolver.AddMessageType(typeof(HpVideoValues), "hpVideoValues");

            return messageResolver;
        }

        /// <summary>
        /// Does nothing with the subscriber.
        /// </summary>
        public void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
            
        }

        [Pure]
        public SerializationMessage MapStringToMessage(string messageString)
        {
            if (messageString == null) throw new ArgumentNullException(nameof(messageString));

            // The path depends only on length. A single character is a command, and two or more
            // characters are value data even if the first one matches a command. Zero characters
            // fall through to null.
            if (messageString.Length == 1)
            {
                return ProcessOneCharMessage(messageString[0]);
            }
            if (messageString.Length > 1)
            {
                return ProcessMultiCharMessage(messageString);
            }
            return null;
        }

        /// <summary>
        /// Casting any char to the enum succeeds, so a character that matches no case reaches
        /// default and returns null. Every message built here has a null transaction number.
        /// </summary>
        [Pure]
        private static SerializationMessage ProcessOneCharMessage(char messageChar)
        {
            switch ((HpVideoOneCharMessageName)messageChar)
            {
                case HpVideoOneCharMessageName.SearchTargets:
                    return new SerializationMessage(null, new HpVideoSearchTargets());
                case HpVideoOneCharMessageName.SetTargetsManually:
                    return new SerializationMessage(null, new HpVideoSetTargetsManually());
                case HpVideoOneCharMessageName.TargetsSetManually:
                    return new SerializationMessage(null, new HpVideoTargetsSetManually());
                case HpVideoOneCharMessageName.StartMeasuring:
                    return new SerializationMessage(null, new HpVideoStartMeasuring());
                // Both stop characters are accepted on input, but MapMessageToString always writes
                // the StopMeasuring1 character.
                case HpVideoOneCharMessageName.StopMeasuring1:
                case HpVideoOneCharMessageName.StopMeasuring0:
                    return new SerializationMessage(null, new HpVideoStopMeasuring());
                case HpVideoOneCharMessageName.RequestValues:
                    return new SerializationMessage(null, new HpVideoRequestValues());

                default:
                    return null;
            }
        }

        [Pure]
        private static SerializationMessage ProcessMultiCharMessage(string messageString)
        {
            if (messageString == null) throw new ArgumentNullException(nameof(messageString));

            // Only FormatException is caught. It is logged as a warning and the caller gets null,
            // the same result as an unknown command; other exception types propagate.
            try
            {
                HpVideoValues message = HpVideoValues.CreateFromMessageString(messageString);
                return new SerializationMessage(null, message);
            }
            catch (FormatException fe)
            {
                Log.Warn("Failed to parse received message '" + messageString + "' into values", fe);
            }

            return null;
        }

        [Pure]
        public string MapMessageToString(SerializationMessage serializationMessage)
        {
            if (serializationMessage == null) throw new ArgumentNullException(nameof(serializationMessage));

            string result;

            switch (serializationMessage.Object)
            {
                case HpVideoSearchTargets _:
                    result = ((char)HpVideoOneCharMessageName.SearchTargets).ToString();
                    break;
                case HpVideoSetTargetsManually _:
                    result = ((char)HpVideoOneCharMessageName.SetTargetsManually).ToString();
                    break;
                case HpVideoTargetsSetManually _:
                    result = ((char)HpVideoOneCharMessageName.TargetsSetManually).ToString();
                    break;
                case HpVideoStartMeasuring _:
                    result = ((char)HpVideoOneCharMessageName.StartMeasuring).ToString();
                    break;
                case HpVideoStopMeasuring _:
                    result = ((char)HpVideoOneCharMessageName.StopMeasuring1).ToString();
                    break;
                case HpVideoRequestValues _:
                    result = ((char)HpVideoOneCharMessageName.RequestValues).ToString();
                    break;
                case HpVideoValues values:
                    // Value messages are the only output that depends on configuration: the
                    // OutputFlags set on the configuration choose how the values are written.
                    result = values.ToMessageString(ConcreteConfig.OutputFlags, Log);
                    break;
                // StatusData produces no text at this layer, so callers must handle a null result.
                case StatusData _:
                    result = null;
                    break;
                // Any other payload type is rejected as UnsupportedMessageType, without a
                // transaction number.
                default:
                    throw new CommunicationException(null,
                        CommunicationStatusCode.UnsupportedMessageType,
                        "Received message type '" + serializationMessage.Object.GetType().Name + "' is not supported.");
            }

            return result;
        }
    }
}
