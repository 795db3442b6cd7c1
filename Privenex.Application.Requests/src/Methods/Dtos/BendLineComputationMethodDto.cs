using System.ComponentModel.DataAnnotations;

using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

/// <summary>
/// Labels come from Strings resource keys. The implicit values 0 to 2 follow the source order.
/// </summary>
public enum BendLineComputationMethodDto
{
    /// <summary>
    /// Two endpoint.
    /// </summary>
    [Display(ResourceType = typeof(Strings), Name = "BendLineComputationMethod_EndPoints")]
    EndPoints,
    
    /// <summary>
    /// Coordinate values of multiple endpoints in user's way.
    /// </summary>
    [Display(ResourceType = typeof(Strings), Name = "BendLineComputationMethod_LinearSegments")]
    LinearSegments,
    
    /// <summary>
    /// Take the coordinate values of the multi segments in the Measurement Target line,
    /// considers as a curve.
    /// </summary>
    [Display(ResourceType = typeof(Strings), Name = "BendLineComputationMethod_SmoothCurve")]
    SmoothCurve,
}
