using Utility.Messaging.Processors;

namespace Utility.Messaging.Protocols.HeController
{
    /// <summary>
    /// Contains a message sent by the HE Controller when asked for displacement.
    /// The class is public to allow server upgrades.
    /// </summary>
    public class HeControllerPointCenterDistanceNotification : IBackgroundNotification
    {
        /// <summary>
        /// Initialize the message with all data.
        /// </summary>
        /// <param name="distance">Value of distance in millimeters</param>
        public HeControllerPointCenterDistanceNotification(double distance)
        {
            Distance = distance;
        }

        /// <summary>
        /// Message name on the wire.
        /// </summary>
        internal const string MessageName = "PD|";
        
        /// <summary>
        /// Contains the distance in millimeters; it is sent on the wire in [mm * 10].
        /// </summary>
        public double Distance { get; }

        /// <summary>
        /// Converts this instance to the equivalent string.
        /// </summary>
        internal  string ToSerializedString()
        {
            return $"{MessageName}{HeControllerConfiguration.ValueToString(Distance)}";
        }

        /// <summary>
        /// Converts the serialized data (distance) to an instance of this message.
        /// </summary>
        /// <param name="stringRepresentation">String representation of the received message</param>
        internal static HeControllerPointCenterDistanceNotification CreateFromSerializedString(string stringRepresentation)
        {
            string distanceString = stringRepresentation;

            // The prefix check lets a bare five-character value be parsed too; the remainder must
            // be exactly five characters or parsing throws.
            if (distanceString.StartsWith(MessageName))
            {
                // Remove the command mark if present.
                distanceString = distanceString.Substring(MessageName.Length, distanceString.Length - MessageName.Length);
            }

            return new HeControllerPointCenterDistanceNotification(HeControllerConfiguration.StringToValue(distanceString));
        }
    }
}
