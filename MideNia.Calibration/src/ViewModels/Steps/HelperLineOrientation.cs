/*
 * Orientation of a helper line: Vertical is shown as X and Horizontal as Y.
 */
using System.ComponentModel.DataAnnotations;

namespace MideNia.Calibration.ViewModels.Steps;

public enum HelperLineOrientation
{
    [Display(Name = "X")]
    Vertical,

    [Display(Name = "Y")]
    Horizontal
}
