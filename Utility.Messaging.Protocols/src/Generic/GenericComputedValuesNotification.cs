/*
 * Parses a received string into a computed-values notification, letting the configuration strip
 * the prefix and parse each delimited value, and returns null when the prefix does not match.
 */
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.Generic
{
    /// <summary>
    /// Contains values computed by the Event Bus.
    /// </summary>
    public class GenericComputedValuesNotification : GenericValues, INotification
    {
        [Pure, UsedImplicitly]
        public static GenericComputedValuesNotification TryCreateFromSerializedString(string stringRepresentation, GenericTextConfiguration config)
        {
            var values = config.StringWithPrefixToValues(stringRepresentation);
            if (values == null)
            {
                return null;
            }

            var valuesInstance = new GenericComputedValuesNotification();
            // The parsed sequence is lazy, so a FormatException from an unparsable value is raised
            // here during AddRange rather than at the earlier call.
            valuesInstance.Values.AddRange(values);
            return valuesInstance;
        }
    }
}
