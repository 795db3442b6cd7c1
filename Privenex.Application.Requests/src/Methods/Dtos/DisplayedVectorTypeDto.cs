/*
 * Selects which vector, if any, is drawn, labeled through Strings resource keys; None is the zero
 * default.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum DisplayedVectorTypeDto
{
    [Display(ResourceType = typeof(Strings), Name = "None")]
    None,
    [Display(ResourceType = typeof(Strings), Name = "Displacement")]
    Displacement,
    [Display(ResourceType = typeof(Strings), Name = "Strain")]
    Strain,
    /// <summary>
    /// Only Velocity uses a type-prefixed key; the others reuse shared keys such as Strain.
    /// </summary>
    [Display(ResourceType = typeof(Strings), Name = "DisplayedVectorType_Velocity")]
    Velocity,
    [Display(ResourceType = typeof(Strings), Name = "Acceleration")]
    Acceleration,
}
