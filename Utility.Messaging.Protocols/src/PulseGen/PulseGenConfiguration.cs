/*
 * Supplies the PulseGen text settings and the line parsers that the mapper relies on. Every parser
 * first splits a trimmed line into a three-character command name and, after a single space, an
 * optional parameter string. The three command parsers then check the parameter shape and throw a
 * CommunicationException whose status separates an unknown command (UnknownCmd) from a bad
 * parameter (Nok). TryParseStatusData instead returns null when a line is not a status reply, so
 * the mapper can fall through to its other checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenConfiguration : TextProtocolConfiguration
    {
        /// <summary>
        /// Sets UTF-8 text, waiting for a reply to each command, and lines ended by carriage return
        /// plus line feed.
        /// </summary>
        public PulseGenConfiguration() :
            base(new UTF8Encoding(), CommunicationResponseBehaviors.WaitForCommandReply,
                 // ReSharper disable once RedundantBoolArgumentName;useful with .editorconfig
                 true, TextMessageDelimiter.CarriageReturnLineFeed)
        {
        }

        /// <summary>
        /// A fresh resolver is built on every read of this property.
        /// </summary>
        public override IReadOnlyMessageTypeResolver MessageResolver => PulseGenMessageMapper.CreateMessageResolver();

        /// <summary>
        /// Returns the bare name of a parameterless command such as "DEV". A line that does not
        /// split into a name throws with UnknownCmd, and a name followed by parameters throws with
        /// Nok, so "SDM 1" ends in a Nok exception.
        /// </summary>
        internal static string ParseCommandWithoutParameter([NotNull] string message)
        {
            var commandNameAndParameters = TryParseCommandNameAndParameters(message);
            if (commandNameAndParameters == null)
            {
                throw PulseGenStatusCode.UnknownCmd.CreateException("Command '" + message +
                                                                    "' is unknown for this protocol.");
            }

            if (commandNameAndParameters.Value.Parameters != null)
            {
                throw PulseGenStatusCode.Nok.CreateException("Command '" + commandNameAndParameters.Value.CommandName +
                                                             "' should not have parameters.");
            }

            return commandNameAndParameters.Value.CommandName;
        }

        /// <summary>
        /// Accepts exactly one integer after the name, so "SDM 1" gives ("SDM", 1). A missing
        /// parameter, a '|' separated list or a non-integer all throw with Nok.
        /// </summary>
        internal static (string CommandName, int Parameter) ParseCommandSingleParameter([NotNull] string message)
        {
            var commandNameAndParameters = TryParseCommandNameAndParameters(message);
            if (commandNameAndParameters == null)
            {
                throw PulseGenStatusCode.UnknownCmd.CreateException("Command '" + message +
                                                                    "' is unknown for this protocol.");
            }

            if (commandNameAndParameters.Value.Parameters == null)
            {
                throw PulseGenStatusCode.Nok.CreateException("Expected a single parameter for command '" +
                                                             commandNameAndParameters.Value.CommandName +
                                                             "', but none was provided.");
            }

            // The '|' check runs before parsing so that "POS 1|2" reports multiple values rather
            // than a failed integer parse.
            if (commandNameAndParameters.Value.Parameters.Contains("|"))
            {
                throw PulseGenStatusCode.Nok.CreateException("Expected a single parameter for command '" +
                                                             commandNameAndParameters.Value.CommandName +
                                                             "', but multiple values were provided.");
            }

            // parse parameters
            if (!int.TryParse(commandNameAndParameters.Value.Parameters, out var parsedParameter))
            {
                // int.TryParse also fails for digits beyond the int range, such as 99999999999.
                throw PulseGenStatusCode.Nok.CreateException(
                    "Invalid parameter for command '" + commandNameAndParameters.Value.CommandName +
                    "': expected an integer value.");
            }

            return (commandNameAndParameters.Value.CommandName, parsedParameter);
        }

        /// <summary>
        /// Splits the parameter string on '|' into integers, so "POS 10|20|30" gives ("POS", [10,
        /// 20, 30]). A lone value such as "POS 5" yields a one-element list.
        /// </summary>
        internal static (string CommandName, IReadOnlyList<int> Parameters) ParseCommandMultiParameter(
            [NotNull] string message)
        {
            var commandNameAndParameters = TryParseCommandNameAndParameters(message);
            if (commandNameAndParameters == null)
            {
                throw PulseGenStatusCode.UnknownCmd.CreateException("Command '" + message +
                                                                    "' is unknown for this protocol.");
            }

            if (commandNameAndParameters.Value.Parameters == null)
            {
                throw PulseGenStatusCode.Nok.CreateException("Expected multiple parameters for command '" +
                                                             commandNameAndParameters.Value.CommandName +
                                                             "', but none were provided.");
            }

            // parse parameters
            string[] splitParameters = commandNameAndParameters.Value.Parameters.Split('|');
            // Receives each parsed value at the same index as its text.
            int[] parametersInt = new int[splitParameters.Length];
            // An empty segment, as in "POS 1||2", or any non-integer fails here with Nok. Any
            // stops at the first failure, so later slots may still hold zero.
            if (splitParameters
                .Where((s, i) => !int.TryParse(s, out parametersInt[i]))
                .Any())
            {
                throw PulseGenStatusCode.Nok.CreateException(
                    "Invalid parameters for command '" + commandNameAndParameters.Value.CommandName +
                    "': all values must be integers.");
            }

            // This pass parses every segment again and fills the whole array before it is
            // returned.
            for (int i = 0; i < splitParameters.Length; ++i)
            {
                if (!int.TryParse(splitParameters[i], out parametersInt[i]))
                {
                    throw PulseGenStatusCode.Nok.CreateException(
                        "Invalid parameters for command '" + commandNameAndParameters.Value.CommandName +
                        "': all values must be integers.");
                }
            }

            return (commandNameAndParameters.Value.CommandName, parametersInt);
        }

        /// <summary>
        /// Returns null for anything that is not a status reply, letting the caller try other
        /// readings of the line.
        /// </summary>
        [CanBeNull]
        internal static StatusData TryParseStatusData(string message)
        {
            // The bare "UNKNOWN CMD" line is compared untrimmed and carries no command name.
            if (message == PulseGenStatusCodeExtensions.UnknownCmdString)
            {
                return PulseGenStatusCode.UnknownCmd.ToStatusData(null);
            }

            var commandNameAndParameters = TryParseCommandNameAndParameters(message);
            if (commandNameAndParameters?.Parameters == null)
            {
                return null;
            }

            // Only the whole parameter string counts. "SDM <ok>" gives Ok for "SDM", while "GDM 1
            // <ok>" has parameters "1 <ok>", matches no status and returns null.
            var statusCode = PulseGenStatusCodeExtensions.TryConvertSerializedString(
                commandNameAndParameters.Value.Parameters);

            return statusCode == null
                ? null
                : statusCode.Value.ToStatusData(commandNameAndParameters.Value.CommandName);
        }

        /// <summary>
        /// Trims the input, then treats a three-character line as a name without parameters, and a
        /// longer line as a name only when its fourth character is a space. For example, "DEV"
        /// gives ("DEV", null), "EIO R &lt;ok&gt;" gives ("EIO", "R &lt;ok&gt;"), and "HELLO" gives
        /// null.
        /// </summary>
        [CanBeNull]
        static (string CommandName, string Parameters)? TryParseCommandNameAndParameters([NotNull] string message)
        {
            message = message.Trim();
            if (message.Length == 3)
            {
                return (message, null);
            }

            // Trimmed lines of zero to two characters also land here and yield null.
            if (message.Length < 4 || message[3] != ' ')
            {
                return null;
            }

            string commandName = message.Substring(0, 3);
            // Everything after the separating space is kept, including any further spaces.
            string parameters = message.Substring(4);
            return (commandName, parameters);
        }
    }
}
