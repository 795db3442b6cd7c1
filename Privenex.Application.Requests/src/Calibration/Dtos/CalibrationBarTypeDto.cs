/*
 * Calibration bar shapes with localized display names; Round is 0, so a default value reads as
 * Round.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    public enum CalibrationBarTypeDto
    {
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.CalibrationBarType_Round))]
        Round,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.CalibrationBarType_Flat))]
        Flat
    }
}
