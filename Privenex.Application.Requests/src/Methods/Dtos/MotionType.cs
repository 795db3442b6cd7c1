/*
 * Lists motion kinds (axial, transversal, omnidirectional, their scaled forms, and Any), labeled
 * through Strings resource keys; Axial is value 0.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum MotionType
{
    [Display(ResourceType = typeof(Strings), Name = "MotionType_Axial")]
    Axial,
    /// <summary>
    /// Transversal uses the shared Transversal key rather than one prefixed with MotionType_ like
    /// its siblings.
    /// </summary>
    [Display(ResourceType = typeof(Strings), Name = "Transversal")]
    Transversal,
    [Display(ResourceType = typeof(Strings), Name = "MotionType_Omnidirectional")]
    Omnidirectional,
    [Display(ResourceType = typeof(Strings), Name = "MotionType_ScaledAxial")]
    ScaledAxial,
    [Display(ResourceType = typeof(Strings), Name = "MotionType_ScaledTransversal")]
    ScaledTransversal,
    [Display(ResourceType = typeof(Strings), Name = "MotionType_ScaledOmnidirectional")]
    ScaledOmnidirectional,
    [Display(ResourceType = typeof(Strings), Name = "MotionType_Any")]
    Any
}
