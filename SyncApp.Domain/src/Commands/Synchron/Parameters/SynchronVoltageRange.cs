/*
 * Voltage input ranges, bipolar (±) and unipolar (0 to max), each with a readable Display name.
 */
using System.ComponentModel.DataAnnotations;

namespace SyncApp.Domain.Commands.Synchron.Parameters
{
    public enum SynchronVoltageRange
    {
        /// <summary>
        /// Numbering starts at 1, so default(SynchronVoltageRange) is 0 and matches no member.
        /// </summary>
        [Display(Name = "±10 V")]
        Bip10Volts = 1,

        [Display(Name = "±5 V")]
        Bip5Volts = 2,

        [Display(Name = "0 - 10 V")]
        Uni10Volts = 3,

        [Display(Name = "0 - 5 V")]
        Uni5Volts = 4,

        [Display(Name = "±2.5 V")]
        Bip2Pt5Volts = 5,

        [Display(Name = "±1.25 V")]
        Bip1Pt25Volts = 6,

        [Display(Name = "0 - 2.5 V")]
        Uni2Pt5Volts = 7,

        [Display(Name = "0 - 1.25 V")]
        Uni1Pt25Volts = 8
    }
}
