/*
 * Trigger modes, each carrying a readable Display name.
 */
using System.ComponentModel.DataAnnotations;

namespace SyncApp.Domain.Commands.Synchron.Parameters
{
    /// <summary>
    /// Values are implicit, from 0 for Peak to 8 for ZeroCrossingBoth, so inserting or reordering
    /// members changes the numbers behind existing names.
    /// </summary>
    public enum SynchronFunctionMode
    {
        [Display(Name = "Peak")]
        Peak,

        [Display(Name = "Valley")]
        Valley,

        [Display(Name = "Peak & Valley")]
        PeakValley,

        [Display(Name = "Strobe")]
        Strobe,

        [Display(Name = "Frequency")]
        Frequency,

        [Display(Name = "Time")]
        Time,

        [Display(Name = "Zero-Crossing Rising")]
        ZeroCrossingRising,

        [Display(Name = "Zero-Crossing Falling")]
        ZeroCrossingFalling,

        [Display(Name = "Zero-Crossing Both")]
        ZeroCrossingBoth
    }
}
