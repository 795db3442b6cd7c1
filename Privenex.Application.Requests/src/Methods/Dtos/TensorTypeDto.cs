/*
 * Selects which strain tensor measure is used (Lagrangian or Eulerian finite strain, logarithmic
 * or Biot strain), labeled through Strings resource keys; LagrangianFiniteStrain is value 0.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum TensorTypeDto
{
    [Display(ResourceType = typeof(Strings), Name = "TensorType_LagrangianFiniteStrain")]
    LagrangianFiniteStrain,
    [Display(ResourceType = typeof(Strings), Name = "TensorType_EulerianFiniteStrain")]
    EulerianFiniteStrain,
    [Display(ResourceType = typeof(Strings), Name = "TensorType_LogarithmicStrain")]
    LogarithmicStrain,
    [Display(ResourceType = typeof(Strings), Name = "TensorType_BiotStrain")]
    BiotStrain
}
