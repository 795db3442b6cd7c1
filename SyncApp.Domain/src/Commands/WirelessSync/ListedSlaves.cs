/*
 * Sends the GLS master query and reads the slave addresses from its reply. A reply containing the
 * no-slaves marker becomes an empty list, which ToString reports with a fixed message.
 */
using System.Text.RegularExpressions;

namespace SyncApp.Domain.Commands.WirelessSync;

public record ListedSlaves( IReadOnlyList<string> Addresses ) {
    public override string ToString() {
        return Addresses.Count == 0
            ? "No connected slave devices."
            : string.Join( "\n", Addresses.Select( a => $"Slave device ID: {a}." ) );
    }
}

public partial class QuerySlaveList : IWirelessSyncMasterQuery<ListedSlaves> {
    private const string Name = "GLS";
    private const string NoConnectedSlaves = "No connected slaves";

    public string ResponsePrefix => Name;

    public string Format() {
        return Name;
    }

    public ListedSlaves Parse( string response ) {
        // This check runs before matching because that reply carries no addresses and would
        // otherwise throw. It is case-sensitive, while the address regex ignores case.
        if ( response.Contains( NoConnectedSlaves ) ) {
            return new ListedSlaves( [] );
        }

        var matches = ListedSlavesRegex().Matches( response );
        if ( matches.Count == 0 ) {
            throw new InvalidOperationException( $"Unexpected slave list format: \"{response}\"." );
        }

        // Addresses keep their 0x prefix and original letter case. Duplicates stay in the list in
        // reply order.
        var addresses = matches.Select( m => m.Groups[ "addr" ].Value ).ToList();
        
        return new ListedSlaves( addresses );
    }

    [ GeneratedRegex( @"Slave adr:\s*(?<addr>0x[0-9a-fA-F]+)", RegexOptions.IgnoreCase ) ]
    private static partial Regex ListedSlavesRegex();
}
