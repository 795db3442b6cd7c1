/*
 * Describes how one Synchron function mode's numeric value is entered: its texts, steps and range.
 */
namespace SyncApp.ViewModels.Synchron;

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
