/*
 * Builds the plain-text VER query and RST command. It also turns the version reply into a
 * VersionInfo holding two integers. Each command sends its own name, and its ResponsePrefix is
 * that same name. The query reads its reply through Parse, while the reset command only declares
 * the exact reply it expects.
 */
using System.Text.RegularExpressions;

namespace SyncApp.Domain.Commands;

public record VersionInfo( int HardwareVersion, int SoftwareVersion ) {
    public override string ToString() {
        return $"Hardware version: {HardwareVersion}.\n" +
               $"Software version: {SoftwareVersion}.";
    }
}

public partial class QueryVersion : IDeviceQuery<VersionInfo> {
    private const string Name = "VER";

    public string ResponsePrefix => Name;

    public string Format() {
        return Name;
    }

    public VersionInfo Parse( string response ) {
        // The pattern can match anywhere in the reply and ignores case, so "hw:3 SW:12" gives
        // VersionInfo(3, 12). The TryParse checks catch digit runs that the regex accepts but an
        // int cannot hold, such as numbers past int.MaxValue.
        var match = VersionRegex().Match( response );
        if ( ! match.Success ) {
            throw new InvalidOperationException( $"Unexpected version format: \"{response}\"." );
        }

        var hwString = match.Groups[ "hw" ].Value;
        var swString = match.Groups[ "sw" ].Value;

        if ( ! int.TryParse( hwString, out var hw ) ) {
            throw new InvalidOperationException( "Invalid hardware version number." );
        }

        if ( ! int.TryParse( swString, out var sw ) ) {
            throw new InvalidOperationException( "Invalid software version number." );
        }

        return new VersionInfo( hw, sw );
    }

    [ GeneratedRegex( @"HW:(?<hw>\d+)\s+SW:(?<sw>\d+)", RegexOptions.IgnoreCase ) ]
    private static partial Regex VersionRegex();
}

public class ResetDevice : IDeviceCommand {
    private const string Name = "RST";

    public string ResponsePrefix => Name;

    public string Format() {
        return Name;
    }

    public string SuccessResponse => "RST <ok>";
}
