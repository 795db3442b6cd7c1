/*
 * Selects how correspondences are searched for, with each mode labeled through a Strings resource
 * key; Regular, first and zero, is the default.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum CorrespondenceFindingModeDto
{
    [Display(ResourceType = typeof(Strings), Name = "CorrespondenceFindingMode_Regular")]
    Regular,
    [Display(ResourceType = typeof(Strings), Name = "CorrespondenceFindingMode_Planar")]
    Planar,
    [Display(ResourceType = typeof(Strings), Name = "CorrespondenceFindingMode_Cylindrical")]
    Cylindrical
}
