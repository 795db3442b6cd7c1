/*
 * Chooses single-ended or differential pulse generator output. The display names come from keys in
 * the Strings resource, so they can be localized.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Devices.Dtos;

public enum PulseGenOutputModeDto
{
    [Display(ResourceType = typeof(Strings), Name = "PulseGenOutputMode_SingleEnded")]
    SingleEnded,
    
    [Display(ResourceType = typeof(Strings), Name = "PulseGenOutputMode_Differential")]
    Differential,
}
