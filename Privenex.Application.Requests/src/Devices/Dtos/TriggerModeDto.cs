/*
 * Chooses rising-edge or falling-edge triggering. Both display names are looked up by key in the
 * Strings resource, so they follow its localization.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Devices.Dtos;

public enum TriggerModeDto
{
    [Display(ResourceType = typeof(Strings), Name = "TriggerMode_Rising")]
    Rising,
    
    [Display(ResourceType = typeof(Strings), Name = "TriggerMode_Falling")]
    Falling,
}
