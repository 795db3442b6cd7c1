/*
 * Selects the triangle layout of a DIC area mesh, each option labeled by a key in the Strings
 * resource class.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum DicAreaMeshTypeDto
{
    /// <summary>
    /// TriangulatedTriangles is first, so it is the value 0 and the default for an unset field.
    /// </summary>
    [Display(ResourceType = typeof(Strings), Name = "DicAreaMeshType_TriangulatedTriangles")]
    TriangulatedTriangles,
    [Display(ResourceType = typeof(Strings), Name = "DicAreaMeshType_InnerRegularEquilateralTriangles")]
    InnerRegularEquilateralTriangles,
    [Display(ResourceType = typeof(Strings), Name = "DicAreaMeshType_InnerRegularRightAngledTriangles")]
    InnerRegularRightAngledTriangles,
    [Display(ResourceType = typeof(Strings), Name = "DicAreaMeshType_NoBoundaryRegularEquilateralTriangles")]
    NoBoundaryRegularEquilateralTriangles,
    [Display(ResourceType = typeof(Strings), Name = "DicAreaMeshType_NoBoundaryRegularRightAngledTriangles")]
    NoBoundaryRegularRightAngledTriangles,
}
