/*
 * Sends the INF query and turns its reply into a DeviceInfo, holding the RF_ID as a hex string and
 * the temperature in Celsius. Parse uses the first match of its pattern anywhere in the reply. It
 * throws InvalidOperationException when there is no match or the temperature cannot be read.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace SyncApp.Domain.Commands.WirelessSync;

public record DeviceInfo( string RfId, double TemperatureCelsius ) {
    public override string ToString() {
        return $"RF_ID: {RfId}.\n" +
               $"Temperature: {TemperatureCelsius:F1} °C.";
    }
}

public partial class QueryDeviceInfo : IWirelessSyncQuery<DeviceInfo> {
    private const string Name = "INF";

    public string ResponsePrefix => Name;

    public string Format() {
        return Name;
    }

    public DeviceInfo Parse( string response ) {
        // For example, "RF_ID: 1A2B Device_temp: 36.6" gives RfId "1A2B" and 36.6. Matching
        // ignores case and allows any whitespace around the values.
        var match = DeviceInfoRegex().Match( response );
        if ( ! match.Success ) {
            throw new InvalidOperationException( $"Unexpected device info format: \"{response}\"." );
        }

        var idString = match.Groups[ "id" ].Value;
        var tempString = match.Groups[ "temp" ].Value;

        if ( string.IsNullOrWhiteSpace( idString ) ) {
            throw new InvalidOperationException( "Invalid RF_ID." );
        }

        // The pattern accepts any mix of digits and dots, so "1.2.3" matches the regex but fails
        // here. Invariant culture reads the dot as the decimal separator.
        if ( !double.TryParse( tempString, NumberStyles.Float, CultureInfo.InvariantCulture, out var tempC ) ) {
            throw new InvalidOperationException( "Invalid temperature value." );
        }

        return new DeviceInfo( idString, tempC );
    }

    [ GeneratedRegex( @"RF_ID:\s*(?<id>[0-9a-fA-F]+)\s+Device_temp:\s*(?<temp>[\d.]+)", RegexOptions.IgnoreCase ) ]
    private static partial Regex DeviceInfoRegex();
}
