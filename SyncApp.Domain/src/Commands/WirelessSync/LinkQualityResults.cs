/*
 * Sends the TLQ master query and reads every slave entry in the reply into a list of address and
 * success-rate pairs. ToString prints one line per slave, with the rate to one decimal place.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace SyncApp.Domain.Commands.WirelessSync;

public record SlaveLinkQuality( string Address, double SuccessRate );
public record LinkQualityResults( IReadOnlyList<SlaveLinkQuality> Slaves ) {
    public override string ToString() {
        return string.Join( "\n", Slaves.Select( s => $"Slave: {s.Address}, Quality: {s.SuccessRate:F1}%." ) );
    }
}

public partial class QueryLinkQuality : IWirelessSyncMasterQuery<LinkQualityResults> {
    private const string Name = "TLQ";

    public string ResponsePrefix => Name;

    public string Format() {
        return Name;
    }

    public LinkQualityResults Parse( string response ) {
        // Every non-overlapping match is taken in order, and text between entries is ignored. For
        // example, "Slave adr: 0x1F success rate: 98.5" yields ("0x1F", 98.5).
        var matches = LinkQualityResultsRegex().Matches( response );
        if ( matches.Count == 0 ) {
            throw new InvalidOperationException( $"Unexpected link quality format: \"{response}\"." );
        }

        // A rate like "9.8.1" passes the digit-and-dot pattern, but double.Parse then throws
        // FormatException rather than InvalidOperationException.
        var qualities = matches.Select( m => new SlaveLinkQuality(
            m.Groups[ "addr" ].Value,
            double.Parse( m.Groups[ "rate" ].Value, CultureInfo.InvariantCulture )
        ) ).ToList();

        return new LinkQualityResults( qualities );
    }

    [ GeneratedRegex( @"Slave adr:\s*(?<addr>0x[0-9a-fA-F]+)\s+success rate:\s*(?<rate>[\d.]+)", RegexOptions.IgnoreCase ) ]
    private static partial Regex LinkQualityResultsRegex();
}
