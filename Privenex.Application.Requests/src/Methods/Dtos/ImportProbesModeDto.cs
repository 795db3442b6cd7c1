/*
 * Flags choosing what a probe import brings in; the members combine bitwise.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

[Flags]
public enum ImportProbesModeDto
{
    /// <summary>
    /// None, value 0, has no label.
    /// </summary>
    None = 0,
    
    [Display(ResourceType = typeof(Strings), Name = "ImportProbesMode_Probes")]
    Probes = 1 << 0,
    
    [Display(ResourceType = typeof(Strings), Name = "ImportProbesMode_TrackingOptions")]
    TrackingOptions = 1 << 1,
    
    /// <summary>
    /// Both is 1 | 2 = 3, the same as combining Probes with TrackingOptions.
    /// </summary>
    [Display(ResourceType = typeof(Strings), Name = "ImportProbesMode_Both")]
    Both = Probes | TrackingOptions
}
