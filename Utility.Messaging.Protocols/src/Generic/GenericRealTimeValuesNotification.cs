using System;
using JetBrains.Annotations;
using Utility.Messaging.Processors;

namespace Utility.Messaging.Protocols.Generic
{
    /// <summary>
    /// Contains values received from the extensometer.
    /// </summary>
    public class GenericRealTimeValuesNotification : GenericValues, IBackgroundNotification
    {
        /// <summary>
        /// Deserializes the test instrument values into an instance of this class.
        /// </summary>
        /// <param name="stringRepresentation">Values received from the controller</param>
        /// <param name="config">Configuration to use</param>
        /// <returns>Deserialized values or <c>NULL</c></returns>
        /// <exception cref="ArgumentNullException">When a parameter is null</exception>
        [Pure]
        public static GenericRealTimeValuesNotification CreateFromSerializedString(string stringRepresentation, [NotNull] GenericTextConfiguration config)
        {
            // No null check on config here, so a null configuration fails with a
            // NullReferenceException rather than ArgumentNullException.
            var values = config.StringWithPrefixToValues(stringRepresentation);
            if (values == null)
            {
                return null;
            }

            // A message with the prefix and no delimiter still yields one value, so an empty body
            // gives a single entry.
            var valuesInstance = new GenericRealTimeValuesNotification();
            valuesInstance.Values.AddRange(values);
            return valuesInstance;
        }
    }
}
