/*
 * Converts this protocol's four status codes to and from their wire strings, and to
 * CommunicationStatusCode and StatusData. Conversion from StatusData is lossy: ExecutionTimedOut
 * and every unlisted code become Error, so any status can be serialized. Parsing a string is an
 * exact, case-sensitive match that returns null for unknown text instead of throwing. The
 * enum-based methods throw ArgumentOutOfRangeException for values outside the four members.
 */
using JetBrains.Annotations;
using System;
using Utility.Messaging.Common;

namespace Utility.Messaging.Protocols.MercuryRt
{
    internal static class MercuryRtStatusCodeExtensions
    {
        /// <summary>
        /// These constants serve both for writing and for matching on read, so changing one changes
        /// both directions.
        /// </summary>
        private const string OkString = "OK";
        private const string ErrorString = "ERROR";
        private const string InvalidString = "INVALID";
        private const string UnknownString = "UNKNOWN";

        [Pure]
        public static string ToSerializedString(this MercuryRtStatusCode code)
        {
            switch (code)
            {
                case MercuryRtStatusCode.Ok:
                    return OkString;
                case MercuryRtStatusCode.Error:
                    return ErrorString;
                case MercuryRtStatusCode.Invalid:
                    return InvalidString;
                case MercuryRtStatusCode.Unknown:
                    return UnknownString;
                default:
                    // Reached only when the enum value is outside the declared members, for
                    // example an integer cast to the enum.
                    throw new ArgumentOutOfRangeException(nameof(code), code, "Unknown status code.");
            }
        }

        [Pure]
        public static CommunicationStatusCode ToStatusCode(this MercuryRtStatusCode code)
        {
            switch (code)
            {
                case MercuryRtStatusCode.Ok:
                    return CommunicationStatusCode.Ok;
                case MercuryRtStatusCode.Error:
                    return CommunicationStatusCode.Error;
                case MercuryRtStatusCode.Invalid:
                    return CommunicationStatusCode.ParameterInvalid;
                case MercuryRtStatusCode.Unknown:
                    return CommunicationStatusCode.IndexUnknown;
                default:
                    throw new ArgumentOutOfRangeException(nameof(code), code, "Unknown status code.");
            }
        }

        [Pure]
        public static StatusData ToStatusData(this MercuryRtStatusCode code)
        {
            // Only the code is carried; the second StatusData argument is always null here.
            return new StatusData(ToStatusCode(code), null);
        }

        /// <summary>
        /// The mapping is not reversible. StatusData with ExecutionTimedOut gives Error and is
        /// written as "ERROR"; reading "ERROR" back and calling ToStatusCode gives
        /// CommunicationStatusCode.Error, not ExecutionTimedOut.
        /// </summary>
        private static MercuryRtStatusCode StatusDataToCode(StatusData statusData)
        {
            if (statusData == null) throw new ArgumentNullException(nameof(statusData));

            switch (statusData.StatusCode)
            {
                case CommunicationStatusCode.Ok:
                    return MercuryRtStatusCode.Ok;
                case CommunicationStatusCode.Error:
                case CommunicationStatusCode.ExecutionTimedOut:
                    return MercuryRtStatusCode.Error;
                case CommunicationStatusCode.ParameterInvalid:
                    return MercuryRtStatusCode.Invalid;
                case CommunicationStatusCode.IndexUnknown:
                    return MercuryRtStatusCode.Unknown;
                default:
                    return MercuryRtStatusCode.Error;
            }
        }

        public static string StatusDataToSerializedString(this StatusData statusData)
        {
            if (statusData == null) throw new ArgumentNullException(nameof(statusData));

            return ToSerializedString(StatusDataToCode(statusData));
        }

        public static MercuryRtStatusCode? TryConvertSerializedStringToCode(this string serializedString)
        {
            if (serializedString == null) throw new ArgumentNullException(nameof(serializedString));

            // A switch on string uses an ordinal comparison, so "ok" or " OK" do not match and end
            // in null.
            switch (serializedString)
            {
                case OkString:
                    return MercuryRtStatusCode.Ok;
                case ErrorString:
                    return MercuryRtStatusCode.Error;
                case InvalidString:
                    return MercuryRtStatusCode.Invalid;
                case UnknownString:
                    return MercuryRtStatusCode.Unknown;
            }

            return null;
        }
    }
}
