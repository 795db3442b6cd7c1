using System;
using JetBrains.Annotations;
using Utility.Messaging.Common;

namespace Utility.Messaging.Protocols.HeController
{
    /// <summary>
    /// Subset of the HE Controller protocol status codes that is mapped on ours.
    /// </summary>
    internal static class HeControllerStatusCodeExtensions
    {
        private const string OkString = "OK";
        private const string UnknownErrorString = "ER|";

        #region Extension methods

        /// <summary>
        /// Converts the HE Controller status code to its string equivalent that is sent across.
        /// </summary>
        [Pure, UsedImplicitly]
        public static string ToSerializedString(HeControllerStatusCode code)
        {
            switch (code)
            {
                case HeControllerStatusCode.Ok:
                    return OkString;
                case HeControllerStatusCode.UnknownError:
                    return UnknownErrorString;
                default:
                    throw new ArgumentOutOfRangeException(nameof(code), code, "Unknown status code.");
            }
        }

        /// <summary>
        /// Converts the HE Controller status code to our status code.
        /// </summary>
        [Pure, UsedImplicitly]
        public static CommunicationStatusCode ToStatusCode(HeControllerStatusCode code)
        {
            switch (code)
            {
                case HeControllerStatusCode.Ok:
                    return CommunicationStatusCode.Ok;
                case HeControllerStatusCode.UnknownError:
                    return CommunicationStatusCode.Error;
                default:
                    throw new ArgumentOutOfRangeException(nameof(code), code, "Unknown status code.");
            }
        }

        /// <summary>
        /// Converts the HE Controller status code to our status data that is understood by our communication modules.
        /// </summary>
        [Pure]
        public static StatusData ToStatusData(HeControllerStatusCode code)
        {
            return new StatusData(ToStatusCode(code), ToSerializedString(code));
        }

        /// <summary>
        /// Converts status data into an HE Controller status code.
        /// </summary>
        private static HeControllerStatusCode StatusDataToCode(StatusData statusData)
        {
            if (statusData == null)
            {
                throw new ArgumentNullException(nameof(statusData));
            }

            // Only Success maps to OK; every other status, including ones with no HE equivalent,
            // is sent as the unknown error.
            if (statusData.StatusCode == CommunicationStatusCode.Ok)
            {
                return HeControllerStatusCode.Ok;
            }
            return HeControllerStatusCode.UnknownError;
        }

        /// <summary>
        /// Converts status data into the serialized string of the HE Controller.
        /// </summary>
        public static string StatusDataToSerializedString(StatusData statusData)
        {
            if (statusData == null)
            {
                throw new ArgumentNullException(nameof(statusData));
            }

            return ToSerializedString(StatusDataToCode(statusData));
        }

        #endregion

        /// <summary>
        /// Converts the HE Controller serialized string into the equivalent enumerated value.
        /// </summary>
        public static HeControllerStatusCode? TryConvertSerializedStringToCode(string serializedString)
        {
            if (serializedString == null)
            {
                throw new ArgumentNullException(nameof(serializedString));
            }

            // Exact match only, so "OK" with trailing whitespace or extra text is not treated as a
            // status.
            switch (serializedString)
            {
                case OkString:
                    return HeControllerStatusCode.Ok;
                case UnknownErrorString:
                    return HeControllerStatusCode.UnknownError;
                default:
                    return null;
            }
        }
    }
}
