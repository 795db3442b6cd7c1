using System.ComponentModel.DataAnnotations;

namespace Privenex.Application.Requests.Calibration.Dtos;

/// <summary>
/// Type of <see cref="RodSpecimenDto"/>
/// </summary>
public enum RodSpecimenTypeDto
{
    /// <summary>
    /// Round rod geometry.
    /// </summary>
    [Display(ResourceType = typeof(Resources.Strings), Name = "RodSpecimenType_Round")]
    Round,

    /// <summary>
    /// Flat rod geometry.
    /// </summary>
    [Display(ResourceType = typeof(Resources.Strings), Name = "RodSpecimenType_Flat")]
    Flat
}
