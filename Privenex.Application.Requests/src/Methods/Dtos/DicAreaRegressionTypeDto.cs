/*
 * Selects the regression a DIC area fit uses, labeled through Strings resource keys; LeastSquares
 * is the zero default.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum DicAreaRegressionTypeDto
{
    [Display(ResourceType = typeof(Strings), Name = "DicAreaRegressionType_LeastSquares")]
    LeastSquares,
    [Display(ResourceType = typeof(Strings), Name = "DicAreaRegressionType_Huber")]
    Huber,
    [Display(ResourceType = typeof(Strings), Name = "DicAreaRegressionType_BiSquare")]
    BiSquare
}
