/*
 * Defines the display and input settings for the function-mode value editor, and a table of them
 * keyed by function mode. SelectedFunctionModeConfig in the control panel view model indexes this
 * table with the current mode, so each selectable mode needs an entry here.
 */
using SyncApp.Resources;
using static SyncApp.Domain.Commands.Synchron.Parameters.SynchronFunctionMode;

namespace SyncApp.ViewModels.Synchron;

/// <summary>
/// Positional record: Hint and ToolTip describe the field and SuffixText is the unit.
/// DecimalPlaces, Increment, LargeIncrement, MinValue and MaxValue set the editor's format, step
/// sizes and limits.
/// </summary>
public record SynchronFunctionModeConfig(
    string Hint,
    string SuffixText,
    int DecimalPlaces,
    double Increment,
    double LargeIncrement,
    double MinValue,
    double MaxValue,
    string ToolTip
);

/// <summary>
/// Holds one static table shared by every view model instance, built once when the class is first
/// used.
/// </summary>
public static class SynchronFunctionModeConfigProvider
{
    /// <summary>
    /// Count-based entries use 0 decimal places, step 1, large step 10 and minimum 1, matching the
    /// integer truncation in SelectedFunctionModeValue. The time entry keeps 3 decimal places with
    /// a minimum of 0.001 s. The three zero-crossing entries share one hint and differ only in
    /// their key.
    /// </summary>
    public static readonly Dictionary<SynchronFunctionMode, SynchronFunctionModeConfig> Configs = new()
    {
        {
            PositiveNthPeak, new SynchronFunctionModeConfig(
                Hint: "Positive peak triggering (n)",
                SuffixText: "samples", DecimalPlaces: 0, Increment: 1, LargeIncrement: 10, MinValue: 1, MaxValue: 0,
                ToolTip: Strings.ToolTip_PolarityNthPeaksSelectionDescription
            )
        },
        {
            NegativeNthValley, new SynchronFunctionModeConfig(
                Hint: "Negative peak triggering (n)",
                SuffixText: "samples", DecimalPlaces: 0, Increment: 1, LargeIncrement: 10, MinValue: 1, MaxValue: 0,
                ToolTip: Strings.ToolTip_PolarityNthPeaksSelectionDescription
            )
        },
        {
            NthPeakAndNthValley, new SynchronFunctionModeConfig(
                Hint: "Positive and negative peak triggering (n)",
                SuffixText: "samples", DecimalPlaces: 0, Increment: 1, LargeIncrement: 10, MinValue: 1, MaxValue: 0,
                ToolTip: Strings.ToolTip_PolarityNthPeaksSelectionDescription
            )
        },
        {
            StrobeByPeriods, new SynchronFunctionModeConfig(
                Hint: "Multi-point mode (periods)",
                SuffixText: "periods", DecimalPlaces: 0, Increment: 1, LargeIncrement: 10, MinValue: 1, MaxValue: 0,
                ToolTip: Strings.ToolTip_StrobeModeSelectionDescription
            )
        },
        {
            StrobeByFrequency, new SynchronFunctionModeConfig(
                Hint: "Multi-point mode (frequency)",
                SuffixText: "Hz", DecimalPlaces: 0, Increment: 1, LargeIncrement: 10, MinValue: 1, MaxValue: 0,
                ToolTip: Strings.ToolTip_StrobeModeSelectionDescription
            )
        },
        {
            StrobeByTime, new SynchronFunctionModeConfig(
                Hint: "Multi-point mode (time)",
                SuffixText: "s", DecimalPlaces: 3, Increment: 0, LargeIncrement: 0.001d, MinValue: 0.001d,  MaxValue: 0,
                ToolTip: Strings.ToolTip_StrobeModeSelectionDescription
            )
        },
        {
            ZeroCrossingRisingEdge, new SynchronFunctionModeConfig(
                Hint: "\"0\" crossing triggering",
                SuffixText: "samples", DecimalPlaces: 0, Increment: 1, LargeIncrement: 10, MinValue: 1, MaxValue: 0,
                ToolTip: Strings.ToolTip_ZeroCrossingEdgeSelectionDescription
            )
        },
        {
            ZeroCrossingFallingEdge, new SynchronFunctionModeConfig(
                Hint: "\"0\" crossing triggering",
                SuffixText: "samples", DecimalPlaces: 0, Increment: 1, LargeIncrement: 10, MinValue: 1, MaxValue: 0,
                ToolTip: Strings.ToolTip_ZeroCrossingEdgeSelectionDescription
            )
        },
        {
            ZeroCrossingBothEdges, new SynchronFunctionModeConfig(
                Hint: "\"0\" crossing triggering",
                SuffixText: "samples", DecimalPlaces: 0, Increment: 1, LargeIncrement: 10, MinValue: 1, MaxValue: 0,
                ToolTip: Strings.ToolTip_ZeroCrossingEdgeSelectionDescription
            )
        },
    };
}
