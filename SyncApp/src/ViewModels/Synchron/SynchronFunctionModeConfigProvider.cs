/*
 * Supplies a fixed lookup from each Synchron function mode to its display setup. Each setup holds
 * a title and a message taken from Strings, a unit label, and five numeric arguments. The
 * dictionary is built once, when the class is first used, and is exposed only through a read-only
 * interface, so view models can read it but cannot add or replace entries through this field.
 */
using SyncApp.Domain.Commands.Synchron.Parameters;
using SyncApp.Resources;
using System.Collections.Generic;

namespace SyncApp.ViewModels.Synchron;

/// <summary>
/// Nine modes are listed. Looking up a mode that has no entry with the indexer throws
/// KeyNotFoundException, so any new SynchronFunctionMode value needs a row here.
/// </summary>
public static class SynchronFunctionModeConfigProvider
{
    /// <summary>
    /// The entries fall into three groups by their numbers. Peak, Valley, PeakValley and the three
    /// zero-crossing modes use the unit "every n-th" with 0, 1, 10, 1 and 1_000_000. Strobe uses
    /// the same numbers except that its last one is 200, and its unit is "points per period".
    /// Frequency ("Hz") and Time ("s") both use 2, 0.05, 1.0 and 1.0, and they end at 1_000.0 and
    /// 1_000_000.0 respectively.
    /// </summary>
    public static readonly IReadOnlyDictionary<SynchronFunctionMode, SynchronFunctionModeConfig> Configs
        = new Dictionary<SynchronFunctionMode, SynchronFunctionModeConfig>
        {
            [SynchronFunctionMode.Peak] =
                new(
                    Strings.Peak,
                    "every n-th",
                    0,
                    1,
                    10,
                    1,
                    1_000_000,
                    Strings.PeakMsg
                ),
            [SynchronFunctionMode.Valley] =
                new(
                    Strings.Valley,
                    "every n-th",
                    0,
                    1,
                    10,
                    1,
                    1_000_000,
                    Strings.ValleyMsg
                ),
            [SynchronFunctionMode.PeakValley] =
                new(
                    Strings.PeakValley,
                    "every n-th",
                    0,
                    1,
                    10,
                    1,
                    1_000_000,
                    Strings.PeakValleyMsg
                ),
            [SynchronFunctionMode.Strobe] =
                new(
                    Strings.Strobe,
                    "points per period",
                    0,
                    1,
                    10,
                    1,
                    200,
                    Strings.StrobeMsg
                ),
            [SynchronFunctionMode.Frequency] =
                new(
                    Strings.Frequency,
                    "Hz",
                    2,
                    0.05,
                    1.0,
                    1.0,
                    1_000.0,
                    Strings.FrequencyMsg
                ),
            [SynchronFunctionMode.Time] =
                new(
                    Strings.Time,
                    "s",
                    2,
                    0.05,
                    1.0,
                    1.0,
                    1_000_000.0,
                    Strings.TimeMsg
                ),
            [SynchronFunctionMode.ZeroCrossingRising] =
                new(
                    Strings.ZeroCrossingRising,
                    "every n-th",
                    0,
                    1,
                    10,
                    1,
                    1_000_000,
                    Strings.ZeroCrossingRisingMsg
                ),
            [SynchronFunctionMode.ZeroCrossingFalling] =
                new(
                    Strings.ZeroCrossingFalling,
                    "every n-th",
                    0,
                    1,
                    10,
                    1,
                    1_000_000,
                    Strings.ZeroCrossingFallingMsg
                ),
            [SynchronFunctionMode.ZeroCrossingBoth] =
                new(
                    Strings.ZeroCrossingBoth,
                    "every n-th",
                    0,
                    1,
                    10,
                    1,
                    1_000_000,
                    Strings.ZeroCrossingBothMsg
                ),
        };
}
