/*
 * Provides the DynaBridge message resolver and a parser that splits a command's parameter text on
 * '|' into trimmed, non-empty values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Utility.Messaging.Resolvers;

namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    public class DynaBridgeConfiguration : DorriRoConfiguration
    {
        #region Message Resolver

        public override IReadOnlyMessageTypeResolver MessageResolver
        {
            // The getter builds a new resolver on every read.
            get { return DynaBridgeMessageMapper.CreateMessageResolver(); }
        }

        #endregion

        internal static (string commandName, IReadOnlyList<string> parameters)? ParseCommandMultiParameter([CanBeNull]string message)
        {
            var rawSplit =  DorriRoConfiguration.CommandNameAndParameters(message);
            // Null, empty or whitespace-only parameter text returns null, so commands without
            // parameters never reach the split.
            if (rawSplit?.parameters == null || string.IsNullOrWhiteSpace(rawSplit.Value.parameters))
                return null;

            // For example, parameter text ' 3| 1 |' becomes ['3', '1'].
            var paramsSplit =
                rawSplit.Value.parameters.Split('|').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
            // Text made only of separators and spaces, such as '| |', leaves nothing and returns
            // null.
            if (paramsSplit.Length == 0)
                return null;

            return (rawSplit.Value.commandName, paramsSplit);
        }

    }
}
