/*
 * Turns DorriRo text fields into int, double, bool and enum values, and bools back into "1" or
 * "0". Every decode failure throws the same way: a CommunicationException built from the Nok
 * status, which maps to NegativeAcknowledgeging rather than a FormatException.
 */
using System;
using System.Globalization;
using Utility.Messaging.Common;

namespace Utility.Messaging.Protocols.DorriRoDevices
{
    internal static class DorriRoIntCodec
    {
        internal static int Decode(string value)
        {
            // Uses NumberStyles.Integer under the current culture, so a sign and surrounding
            // whitespace are accepted. For example, " 42" gives 42, while "4.2" or "" throws.
            if (!int.TryParse(value, out var returnValue))
            {
                throw DorriRoStatusCodeExtensions.CreateException(DorriRoStatusCode.Nok, $"Invalid integer value '{value}'.");
            }

            return returnValue;
        }
    }

    internal static class DorriRoDoubleCodec
    {
        internal static double Decode(string value)
        {
            // The invariant culture makes "1.5" parse the same way on any machine locale. Float
            // style also accepts an exponent, so "1e3" gives 1000, but thousands separators are
            // rejected.
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var doubleValue))
            {
                throw DorriRoStatusCodeExtensions.CreateException(DorriRoStatusCode.Nok, $"Invalid double value '{value}'.");
            }

            return doubleValue;
        }
    }

    internal static class DorriRoBoolCodec
    {
        internal static string Encode(bool value)
        {
            return value ? "1" : "0";
        }

        internal static bool Decode(string value)
        {
            // Only the exact strings "0" and "1" are accepted; " 1" or "true" throws.
            return value switch
            {
                "0" => false,
                "1" => true,
                _ => throw DorriRoStatusCodeExtensions.CreateException(DorriRoStatusCode.Nok, $"Invalid value '{value}'. Expected '0' or '1'.")
            };
        }
    }

    internal static class DorriRoEnumCodec
    {
        internal static T Decode<T>(int value)
            where T : struct, Enum
        {
            // Membership is checked before the cast, because Enum.ToObject turns any number into
            // an enum value. For example, 7 for an enum whose members are 0 to 2 throws.
            if (!Enum.IsDefined(typeof(T), value))
            {
                throw DorriRoStatusCodeExtensions.CreateException(DorriRoStatusCode.Nok, $"Invalid value '{value}' for enum {typeof(T).Name}.");
            }

            return (T)Enum.ToObject(typeof(T), value);
        }
    }
}
