/*
 * Translates between the three DorriRo status words and CommunicationStatusCode in both
 * directions. Incoming text goes through TryConvertSerializedString and then ToStatusData.
 * Outgoing StatusData is mapped back to a DorriRo code and then to text through
 * ToSerializedString. CreateException reuses the same mapping, so decode errors carry the matching
 * communication status.
 */
using System;
using Utility.Messaging.Common;

namespace Utility.Messaging.Protocols.DorriRoDevices
{
    internal static class DorriRoStatusCodeExtensions
    {
        private const string OkString = "<ok>";
        private const string NokString = "<nok>";
        internal const string UnknownCmdString = "UNKNOWN CMD";

        private static string ToSerializedString(this DorriRoStatusCode status, string commandName)
        {
            var statusString = status switch
            {
                DorriRoStatusCode.Ok => OkString,
                DorriRoStatusCode.Nok => NokString,
                DorriRoStatusCode.UnknownCmd => UnknownCmdString,
                _ => throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown status code.")
            };

            // UnknownCmd is never prefixed, and a null name gives the bare word. For example,
            // (Nok, "SDM") gives "SDM <nok>", and (UnknownCmd, "SDM") gives "UNKNOWN CMD".
            if (status == DorriRoStatusCode.UnknownCmd || commandName is null)
            {
                return statusString;
            }

            return $"{commandName} {statusString}";
        }

        /// <summary>
        /// Ok maps to Ok, Nok to NegativeAcknowledgeging, and UnknownCmd to
        /// MessageTypeNotSupported.
        /// </summary>
        internal static CommunicationStatusCode ToStatusCode(this DorriRoStatusCode status) =>
            status switch
            {
                DorriRoStatusCode.Ok => CommunicationStatusCode.Ok,
                DorriRoStatusCode.Nok => CommunicationStatusCode.NegativeAcknowledgeging,
                DorriRoStatusCode.UnknownCmd => CommunicationStatusCode.MessageTypeNotSupported,
                _ => throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown status code.")
            };

        internal static StatusData ToStatusData(this DorriRoStatusCode status, string commandName) =>
            new StatusData(status.ToStatusCode(), commandName);

        internal static string StatusDataToSerializedString(StatusData statusData)
        {
            // Every status code other than Ok and DorriRoNok is written as the unknown-command
            // string.
            var status = statusData.StatusCode switch
            {
                CommunicationStatusCode.Ok => DorriRoStatusCode.Ok,
                CommunicationStatusCode.NegativeAcknowledgeging => DorriRoStatusCode.Nok,
                _ => DorriRoStatusCode.UnknownCmd
            };

            // The status data's Message is used as the command-name prefix; when it is null, only
            // the status word is written.
            return status.ToSerializedString(statusData.Message);
        }

        /// <summary>
        /// The match is exact and case-sensitive, so "&lt;OK&gt;" or "&lt;ok&gt; " returns null.
        /// </summary>
        internal static DorriRoStatusCode? TryConvertSerializedString(string message) =>
            message switch
            {
                OkString => DorriRoStatusCode.Ok,
                NokString => DorriRoStatusCode.Nok,
                UnknownCmdString => DorriRoStatusCode.UnknownCmd,
                _ => null
            };

        /// <summary>
        /// For example, Nok gives a CommunicationException with NegativeAcknowledgeging status.
        /// </summary>
        internal static CommunicationException CreateException(this DorriRoStatusCode status, string errorMessage)
        {
            var statusCode = status.ToStatusCode();
            return new CommunicationException(null, statusCode, errorMessage);
        }
    }
}
