/*
 * Selects how a map's color scale range is set, labeled through Strings resource keys.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum MapScaleRangeTypeDto
{
    /// <summary>
    /// Custom is first, so it is value 0 and the default.
    /// </summary>
    [Display(ResourceType = typeof(Strings), Name = "Custom")] 
    Custom,

    [Display(ResourceType = typeof(Strings), Name = "MapScaleRangeType_Unified")]
    Unified,

    [Display(ResourceType = typeof(Strings), Name = "MapScaleRangeType_Global")]
    Global,

    [Display(ResourceType = typeof(Strings), Name = "MapScaleRangeType_Local")]
    Local
}
