/*
 * Names the quantities a colored segment can show. Each member has two labels: a localized Display
 * name, found by key in the Strings resource class, and a fixed CanvasDisplay name given as plain
 * text.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;
using WpfCanvas.Utils;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum ColoredSegmentValueTypeDto
{
    /// <summary>
    /// None has no labels. As the first member it takes the value 0, so an unset or default field
    /// of this type reads as None.
    /// </summary>
    None,
    [Display(ResourceType = typeof(Strings), Name = "Strain")]
    [CanvasDisplay(Name = "Strain")]
    Strain,
    [Display(ResourceType = typeof(Strings), Name = "Displacement")]
    [CanvasDisplay(Name = "Displacement")]
    Displacement,
    [Display(ResourceType = typeof(Strings), Name = "Deflection")]
    [CanvasDisplay(Name = "Deflection")]
    Deflection,
    [Display(ResourceType = typeof(Strings), Name = "ColoredSegmentValueType_CurvatureXY")]
    [CanvasDisplay(Name = "Curvature XY")]
    CurvatureXy,
    [Display(ResourceType = typeof(Strings), Name = "ColoredSegmentValueType_CurvatureXZ")]
    [CanvasDisplay(Name = "Curvature XZ")]
    CurvatureXz,
    [Display(ResourceType = typeof(Strings), Name = "ColoredSegmentValueType_CurvatureYZ")]
    [CanvasDisplay(Name = "Curvature YZ")]
    CurvatureYz,
    /// <summary>
    /// Members take consecutive values in declaration order, so adding or moving one here changes
    /// the number behind every later member.
    /// </summary>
    [Display(ResourceType = typeof(Strings), Name = "ColoredSegmentValueType_RadiusXY")]
    [CanvasDisplay(Name = "Radius XY")]
    RadiusXy,
    [Display(ResourceType = typeof(Strings), Name = "ColoredSegmentValueType_RadiusXZ")]
    [CanvasDisplay(Name = "Radius XZ")]
    RadiusXz,
    [Display(ResourceType = typeof(Strings), Name = "ColoredSegmentValueType_RadiusYZ")]
    [CanvasDisplay(Name = "Radius YZ")]
    RadiusYz,
    [Display(ResourceType = typeof(Strings), Name = "ColoredSegmentValueType_AbsoluteRadiusXY")]
    [CanvasDisplay(Name = "Radius XY")]
    AbsoluteRadiusXy,
    [Display(ResourceType = typeof(Strings), Name = "ColoredSegmentValueType_AbsoluteRadiusXZ")]
    [CanvasDisplay(Name = "Radius XZ")]
    AbsoluteRadiusXz,
    [Display(ResourceType = typeof(Strings), Name = "ColoredSegmentValueType_AbsoluteRadiusYZ")]
    [CanvasDisplay(Name = "Radius YZ")]
    AbsoluteRadiusYz
}
