/*
 * Chooses a numeric format whose display name shows its digit layout: three integer digits and two
 * decimals, or four and one.
 */
using System.ComponentModel.DataAnnotations;

namespace Privenex.Application.Requests.Devices.Dtos;

public enum Zp500NNumericFormatDto
{
    [Display(Name = "000.00")]
    ThreeDotTwo,
    
    [Display(Name = "0000.0")]
    FourDotOne,
}
