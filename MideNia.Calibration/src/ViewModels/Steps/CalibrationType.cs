/*
 * Lists the calibration types a user can choose from. The Display attribute on each value takes
 * its shown name from the localized Strings resource.
 */
using System.ComponentModel.DataAnnotations;
using MideNia.Calibration.Resources;

namespace MideNia.Calibration.ViewModels.Steps;

public enum CalibrationType
{
    [Display(ResourceType = typeof(Strings), Name = nameof(Strings.FullWithGrid))]
    FullWithGrid,

    [Display(ResourceType = typeof(Strings), Name = nameof(Strings.Perspective))]
    Perspective,

    [Display(ResourceType = typeof(Strings), Name = nameof(Strings.ScaleAndOrientation))]
    ScaleAndOrientation,

    [Display(ResourceType = typeof(Strings), Name = nameof(Strings.ScaleOnly))]
    ScaleOnly
}
