/*
 * Request that switches embedded mode on or off, answered with the same message type. It is sent
 * as !Embedded=1 or !Embedded=0.
 */
using System;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.PixConnect
{
    [PublicAPI]
    public class PixConnectSetEmbedded : IRequest<PixConnectSetEmbedded>
    {
        internal const string MessagePrefix = "!Embedded=";

        // ReSharper disable once UnusedMember.Local
        private PixConnectSetEmbedded()
            : this(false)
        {
        }

        public PixConnectSetEmbedded(bool isEmbedded)
        {
            IsEmbedded = isEmbedded;
        }

        public bool IsEmbedded { get; }

        [Pure]
        internal string ToSerializedString()
        {
            return $"{MessagePrefix}{(IsEmbedded ? 1 : 0)}";
        }

        internal static PixConnectSetEmbedded? TryCreateFromMessageString([NotNull] string messageString)
        {
            // Only the final character is checked: "!Embedded=1" gives true, "!Embedded=0" gives
            // false, and any other ending gives null.
            if (messageString.EndsWith("1"))
                return new PixConnectSetEmbedded(true);

            if (messageString.EndsWith("0"))
                return new PixConnectSetEmbedded(false);

            return null;
        }

        internal bool IsEqual( [NotNull] PixConnectSetEmbedded otherValue)
        {
            if (otherValue == null)
                throw new ArgumentNullException(nameof(otherValue));

            return this.IsEmbedded == otherValue.IsEmbedded;
        }
    }
}
