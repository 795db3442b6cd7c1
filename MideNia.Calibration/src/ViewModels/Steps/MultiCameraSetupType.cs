/*
 * Says whether multiple cameras are calibrated joined or independently. The shown names come from
 * the localized Strings resource.
 */
using System.ComponentModel.DataAnnotations;
using MideNia.Calibration.Resources;

namespace MideNia.Calibration.ViewModels.Steps;

public enum MultiCameraSetupType
{
    [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MultiCameraSetupJoined))]
    Joined,

    [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MultiCameraSetupIndependent))]
    Independent
}
