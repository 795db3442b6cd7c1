/*
 * Request to start measuring, carrying whether notifications are sent automatically. It serializes
 * as START AUTO or START MANUAL and is rebuilt from the single parameter that follows the name.
 */
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.MercuryRt
{
    public class MercuryRtStartMeasuring : IRequest, IMercuryRtNamedMessage
    {
        internal const string MessageName = "START";

        private const int MaxParamCount = 1;
        private const string NotifyString = "AUTO";
        private const string SilentString = "MANUAL";

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        public bool NotificationsSent { get; }

        public MercuryRtStartMeasuring(bool automaticNotifications)
        {
            NotificationsSent = automaticNotifications;
        }

        /// <summary>
        /// Leaves NotificationsSent at its default of false, the same as MANUAL.
        /// </summary>
        private MercuryRtStartMeasuring()
        {
        }

        [Pure]
        internal string ToSerializedString()
        {
            return NotificationsSent ? MessageName + " " + NotifyString : MessageName + " " + SilentString;
        }

        internal static MercuryRtStartMeasuring? TryCreateFromParameter([CanBeNull] string? notifyString)
        {
            // Matching is exact and case-sensitive. A missing parameter counts as MANUAL, and any
            // other text gives null.
            switch (notifyString)
            {
                case NotifyString:
                    return new MercuryRtStartMeasuring(true);
                case SilentString:
                case null:
                    return new MercuryRtStartMeasuring(false);
                default:
                    return null;
            }
        }
    }
}
