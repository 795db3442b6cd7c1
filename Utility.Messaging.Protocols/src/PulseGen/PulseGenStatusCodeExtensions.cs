/*
 * Converts PulseGen status outcomes between their wire text, the shared CommunicationStatusCode
 * values and StatusData. Incoming replies go through TryConvertSerializedString and ToStatusData,
 * and outgoing StatusData goes through StatusDataToSerializedString and ToSerializedString.
 * CreateException turns an outcome into an exception for the parsers to throw.
 */
using System;
using Utility.Messaging.Common;

namespace Utility.Messaging.Protocols.PulseGen
{
    internal static class PulseGenStatusCodeExtensions
    {
        private const string OkString = "<ok>";
        private const string NokString = "<nok>";
        internal const string UnknownCmdString = "UNKNOWN CMD";

        /// <summary>
        /// Puts the command name before the marker, so Ok with "SDM" gives "SDM &lt;ok&gt;" and Ok
        /// with null gives "&lt;ok&gt;".
        /// </summary>
        static string ToSerializedString(this PulseGenStatusCode status, string commandName)
        {
            string statusString;
            switch (status)
            {
                case PulseGenStatusCode.Ok:
                    statusString = OkString;
                    break;
                case PulseGenStatusCode.Nok:
                    statusString = NokString;
                    break;
                case PulseGenStatusCode.UnknownCmd:
                    statusString = UnknownCmdString;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown status code.");
            }

            // UnknownCmd is always written bare as "UNKNOWN CMD", even when a command name is
            // supplied.
            return status == PulseGenStatusCode.UnknownCmd || commandName == null
                ? statusString
                : commandName + " " + statusString;
        }

        /// <summary>
        /// Nok maps to NegativeAcknowledgeging and UnknownCmd to MessageTypeNotSupported; a value
        /// outside the enum throws.
        /// </summary>
        internal static CommunicationStatusCode ToStatusCode(this PulseGenStatusCode status)
        {
            CommunicationStatusCode statusCode;
            switch (status)
            {
                case PulseGenStatusCode.Ok:
                    statusCode = CommunicationStatusCode.Ok;
                    break;
                case PulseGenStatusCode.Nok:
                    statusCode = CommunicationStatusCode.NegativeAcknowledgeging;
                    break;
                case PulseGenStatusCode.UnknownCmd:
                    statusCode = CommunicationStatusCode.MessageTypeNotSupported;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown status code.");
            }

            return statusCode;
        }

        internal static StatusData ToStatusData(this PulseGenStatusCode status, string commandName)
        {
            return new StatusData(status.ToStatusCode(), commandName);
        }

        /// <summary>
        /// Reverses ToStatusCode for Ok and NegativeAcknowledgeging and writes StatusData.Message
        /// as the command name.
        /// </summary>
        internal static string StatusDataToSerializedString(StatusData statusData)
        {
            if (statusData == null)
            {
                throw new ArgumentNullException(nameof(statusData));
            }

            PulseGenStatusCode statusCode;
            switch (statusData.StatusCode)
            {
                case CommunicationStatusCode.Ok:
                    statusCode = PulseGenStatusCode.Ok;
                    break;
                case CommunicationStatusCode.NegativeAcknowledgeging:
                    statusCode = PulseGenStatusCode.Nok;
                    break;
                // Every other code, including MessageTypeNotSupported, collapses to UnknownCmd, so
                // the line becomes "UNKNOWN CMD".
                default:
                    statusCode = PulseGenStatusCode.UnknownCmd;
                    break;
            }

            return statusCode.ToSerializedString(statusData.Message);
        }

        /// <summary>
        /// Matches the whole string exactly and case-sensitively; anything else, such as "1
        /// &lt;ok&gt;", returns null rather than throwing.
        /// </summary>
        internal static PulseGenStatusCode? TryConvertSerializedString(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            switch (message)
            {
                case OkString:
                    return PulseGenStatusCode.Ok;
                case NokString:
                    return PulseGenStatusCode.Nok;
                case UnknownCmdString:
                    return PulseGenStatusCode.UnknownCmd;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only builds the exception; the caller throws it.
        /// </summary>
        internal static CommunicationException CreateException(this PulseGenStatusCode status, string errorMessage)
        {
            return new CommunicationException(null, status.ToStatusCode(), errorMessage);
        }
    }
}
