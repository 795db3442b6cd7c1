/*
 * Legacy 2D calibration kinds; each Display attribute names a Resources.Strings entry, so the
 * shown label comes from localized resources under the same name as the member.
 */
using System.ComponentModel.DataAnnotations;

namespace MideNia.Calibration.ViewModels.Steps;

public enum CalibrationTypeLegacy
{
    [Display(Name = nameof(Resources.Strings.FullWithGrid), ResourceType = typeof(Resources.Strings))]
    FullWithGrid,
    [Display(Name = nameof(Resources.Strings.Perspective), ResourceType = typeof(Resources.Strings))]
    Perspective,
    [Display(Name = nameof(Resources.Strings.ScaleAndOrientation), ResourceType = typeof(Resources.Strings))]
    ScaleAndOrientation
}
