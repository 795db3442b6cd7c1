/*
 * Lists analog input ranges as explicitly numbered members, each with a Display name used as its
 * shown text. The numbers fall into blocks: bipolar voltages from 0, unipolar voltages from 100,
 * currents from 200, and one ratio range at 400.
 */
using System.ComponentModel.DataAnnotations;

namespace Privenex.Application.Requests.Devices.Dtos;

public enum MccAnalogRangeDto
{
    /// <summary>
    /// The only negative member, and the only one shown as N/A rather than as a range.
    /// </summary>
    [Display(Name = "N/A")]
    NotUsed = -1,

    // bipolar
    [Display(Name = "±5 V")]
    Bip5Volts = 0,

    /// <summary>
    /// Explicit values mean numeric order does not follow span size, so ±5 V is 0 and ±10 V is 1.
    /// Moving lines around leaves every member's number unchanged.
    /// </summary>
    [Display(Name = "±10 V")]
    Bip10Volts = 1,

    [Display(Name = "±2.5 V")]
    Bip2Pt5Volts = 2,

    [Display(Name = "±1.25 V")]
    Bip1Pt25Volts = 3,

    [Display(Name = "±1 V")]
    Bip1Volts = 4,

    [Display(Name = "±0.625 V")]
    BipPt625Volts = 5,

    [Display(Name = "±0.5 V")]
    BipPt5Volts = 6,

    [Display(Name = "±0.1 V")]
    BipPt1Volts = 7,

    [Display(Name = "±0.05 V")]
    BipPt05Volts = 8,

    [Display(Name = "±0.01 V")]
    BipPt01Volts = 9,

    [Display(Name = "±0.005 V")]
    BipPt005Volts = 10,

    [Display(Name = "±1.67 V")]
    Bip1Pt67Volts = 11,

    [Display(Name = "±0.25 V")]
    BipPt25Volts = 12,

    [Display(Name = "±0.2 V")]
    BipPt2Volts = 13,

    [Display(Name = "±2 V")]
    Bip2Volts = 14,

    [Display(Name = "±20 V")]
    Bip20Volts = 15,

    [Display(Name = "±4 V")]
    Bip4Volts = 16,

    /// <summary>
    /// The display text gives the full fraction, ±0.3125 V, while the member name keeps only Pt312.
    /// </summary>
    [Display(Name = "±0.3125 V")]
    BipPt312Volts = 17,

    [Display(Name = "±0.15625 V")]
    BipPt156Volts = 18,

    [Display(Name = "±0.078125 V")]
    BipPt078Volts = 19,

    [Display(Name = "±60 V")]
    Bip60Volts = 20,

    [Display(Name = "±15 V")]
    Bip15Volts = 21,

    [Display(Name = "±0.125 V")]
    BipPt125Volts = 22,

    [Display(Name = "±30 V")]
    Bip30Volts = 23,

    // unipolar
    [Display(Name = "0 - 10 V")]
    Uni10Volts = 100,

    [Display(Name = "0 - 5 V")]
    Uni5Volts = 101,

    [Display(Name = "0 - 2.5 V")]
    Uni2Pt5Volts = 102,

    [Display(Name = "0 - 2 V")]
    Uni2Volts = 103,

    [Display(Name = "0 - 1.25 V")]
    Uni1Pt25Volts = 104,

    [Display(Name = "0 - 1 V")]
    Uni1Volts = 105,

    [Display(Name = "0 - 0.1 V")]
    UniPt1Volts = 106,

    [Display(Name = "0 - 0.01 V")]
    UniPt01Volts = 107,

    [Display(Name = "0 - 0.02 V")]
    UniPt02Volts = 108,

    [Display(Name = "0 - 1.67 V")]
    Uni1Pt67Volts = 109,

    [Display(Name = "0 - 0.5 V")]
    UniPt5Volts = 110,

    [Display(Name = "0 - 0.25 V")]
    UniPt25Volts = 111,

    [Display(Name = "0 - 0.2 V")]
    UniPt2Volts = 112,

    [Display(Name = "0 - 0.05 V")]
    UniPt05Volts = 113,

    [Display(Name = "0 - 4 V")]
    Uni4Volts = 114,

    // milliamp
    [Display(Name = "4 - 20 mA")]
    Ma4To20 = 200,

    [Display(Name = "2 - 10 mA")]
    Ma2To10 = 201,

    [Display(Name = "1 - 5 mA")]
    Ma1To5 = 202,

    [Display(Name = "0.5 - 2.5 mA")]
    MaPt5To2Pt5 = 203,

    [Display(Name = "0 - 20 mA")]
    Ma0To20 = 204,

    /// <summary>
    /// Sits in the 200 block next to the milliamp ranges, but it is a bipolar range labeled in
    /// amps.
    /// </summary>
    [Display(Name = "±0.025 amps")]
    BipPt025Amps = 205,

    /// <summary>
    /// Stands alone at 400, outside the voltage and current blocks, and uses a unit of volts per
    /// volt.
    /// </summary>
    [Display(Name = "±0.025 V/V")]
    BipPt025VoltsPerVolt = 400,
}
