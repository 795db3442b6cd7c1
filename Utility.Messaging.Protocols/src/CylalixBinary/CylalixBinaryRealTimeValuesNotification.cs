/*
 * Real-time values notification of the Cylalix binary protocol, holding one nullable value per
 * channel in the inherited Values list. Header checking, parsing and encoding are all delegated to
 * the message factory.
 */
using System;
using JetBrains.Annotations;
using Utility.Messaging.Processors;
using Utility.Messaging.Protocols.Generic;

namespace Utility.Messaging.Protocols.CylalixBinary
{
    public class CylalixBinaryRealTimeValuesNotification : GenericValues, ICylalixBinaryMessage, IBackgroundNotification
    {
        [Pure]
        internal static bool IsValidPrefix(byte b0, byte b1, out int totalMessageLengthBytes)
        {
            return CylalixBinaryMessageFactory.IsValidValuesHeader(b0, b1, out totalMessageLengthBytes);
        }

        [Pure]
        internal static CylalixBinaryRealTimeValuesNotification From(ReadOnlySpan<byte> data)
        {
            // The CRC and footer are checked first, so a corrupt frame throws
            // CommunicationException before any value is read.
            CylalixBinaryMessageFactory.CheckMessageCrc(data);

            var res = new CylalixBinaryRealTimeValuesNotification();
            CylalixBinaryMessageFactory.PopulateValues(data, res.Values);
            return res;
        }

        [Pure]
        public int WriteMessageTo(Span<byte> buffer)
        {
            return CylalixBinaryMessageFactory.WriteValuesTo(Values, buffer);
        }
    }
}
