/*
 * Chooses between point disparity and triangulation as the evaluation method; PointDisparity is
 * value 0, the default.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum EvaluationMethodDto
{
    [Display(ResourceType = typeof(Strings), Name = "EvaluationMethod_PointDisparity")]
    PointDisparity,
    [Display(ResourceType = typeof(Strings), Name = "EvaluationMethod_Triangulation")]
    Triangulation
}
