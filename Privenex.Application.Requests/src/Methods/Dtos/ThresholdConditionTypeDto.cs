/*
 * Picks the comparison for a threshold, labeled with operator symbols; None is value 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum ThresholdConditionTypeDto
{
    [Display(Name = "")]
    None,
    [Display(Name = "<=")]
    LowerOrEqual,
    [Display(Name = ">=")]
    GreaterOrEqual
}
