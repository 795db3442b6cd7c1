/*
 * Selects how motion is removed, from None through translation to partial or world perspective,
 * labeled by Strings resource keys; None is value 0.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum MotionRemovalModeDto
{
    [Display(ResourceType = typeof(Strings), Name = "None")]
    None,
    [Display(ResourceType = typeof(Strings), Name = "MotionRemovalMode_Translation")]
    Translation,
    [Display(ResourceType = typeof(Strings), Name = "MotionRemovalMode_PartialPerspective")]
    PartialPerspective,
    [Display(ResourceType = typeof(Strings), Name = "MotionRemovalMode_WorldPerspective")]
    WorldPerspective
}
