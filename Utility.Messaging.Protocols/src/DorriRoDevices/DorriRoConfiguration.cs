/*
 * Holds the shared DorriRo text-protocol settings: UTF-8, wait for a reply to each command, and
 * line-feed framing. It also splits a received line into a three-character command name and an
 * optional parameter. CommandNameAndParameters is the common splitter. The three Parse helpers
 * call it and keep only the shape they handle, returning null otherwise so a caller can try its
 * next parser.
 */
using System;
using System.Text;
using Utility.Messaging.Common;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.DorriRoDevices
{
    /// <summary>Configuration base class for messages of the Messaging DorriRo device.</summary>
    /// <remarks>Separator is not used and not allowed.</remarks>
    public abstract class DorriRoConfiguration : TextProtocolConfiguration
    {
        protected DorriRoConfiguration()
            : base(new UTF8Encoding(), CommunicationResponseBehaviors.WaitForCommandReply, true, TextMessageDelimiter.LineFeed)
        {
        }

        internal static StatusData ParseStatusData(string message)
        {
            // "UNKNOWN CMD" must be tested before splitting, because its fourth character is not a
            // space and the splitter would reject it. The comparison runs on the untrimmed line.
            // The resulting status carries no command name.
            if (message == "UNKNOWN CMD")
            {
                return DorriRoStatusCodeExtensions.ToStatusData(DorriRoStatusCode.UnknownCmd, null);
            }

            var nameAndParameter = CommandNameAndParameters(message);
            if (nameAndParameter?.Item2 is null)
            {
                return null;
            }

            // The whole parameter must be a status word. For example, "SDM <ok>" gives
            // StatusData(Ok, "SDM"), while "GDM 1 <ok>" has parameter "1 <ok>" and returns null,
            // leaving the line to the reply parsers.
            var statusCode = DorriRoStatusCodeExtensions.TryConvertSerializedString(nameAndParameter.Value.Item2);
            if (statusCode is null)
            {
                return null;
            }

            return statusCode.Value.ToStatusData(nameAndParameter.Value.Item1);
        }

        internal static string ParseCommandWithoutParameter(string message)
        {
            var nameAndParameter = CommandNameAndParameters(message);

            // Yields the name only for a bare name. For example, "RST" gives "RST", while "SDM 1"
            // gives null.
            return nameAndParameter?.Item2 is null ? nameAndParameter?.Item1 : null;
        }

        internal static (string commandName, string parameter)? ParseCommandSingleParameter(string message)
        {
            var nameAndParameter = CommandNameAndParameters(message);

            if (nameAndParameter?.Item2 is null)
            {
                return null;
            }

            return nameAndParameter.Value;
        }

        internal static (string commandName, string parameters)? CommandNameAndParameters(string message)
        {
            // After trimming, any three characters count as a bare command name with a null
            // parameter.
            message = message.Trim();
            if (message.Length == 3)
            {
                return (message, null);
            }

            const char commandParameterDelimiter = ' ';
            // Anything longer must have a space as its fourth character; everything after that
            // space, including extra spaces, is the parameter. For example, "SDM 2" gives ("SDM",
            // "2"), "SDM  2" gives ("SDM", " 2"), and "SDMX 2" gives null.
            if (message.Length < 4 || message[3] != commandParameterDelimiter)
            {
                return null;
            }

            var messageName = message.Substring(0, 3);
            var parameter = message.Substring(4);
            return (messageName, parameter);
        }
    }
}
