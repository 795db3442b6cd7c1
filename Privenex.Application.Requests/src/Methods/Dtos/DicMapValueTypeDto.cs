/*
 * Names the values a DIC map can show: positions, their changes, and strains in percent, each with
 * a Display label and a CanvasDisplay label.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;
using WpfCanvas.Utils;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum DicMapValueTypeDto
{
    /// <summary>
    /// Most members set Display.Name without a ResourceType, so that text is used as is and is not
    /// looked up or localized.
    /// </summary>
    [Display(Name = "X")]
    [CanvasDisplay(Name = "X")]
    PositionX,
    [Display(Name = "Y")]
    [CanvasDisplay(Name = "Y")]
    PositionY,
    [Display(Name = "Z")]
    [CanvasDisplay(Name = "Z")]
    PositionZ,
    /// <summary>
    /// Display labels use Greek letters and the ∆ sign, while CanvasDisplay spells them out in
    /// plain ASCII, as in Rho and Delta X.
    /// </summary>
    [Display(Name = "ρ")]
    [CanvasDisplay(Name = "Rho")]
    PositionRho,
    [Display(Name = "φ [°]")]
    [CanvasDisplay(Name = "Phi [deg]")]
    PositionPhi,
    [Display(Name = "∆X")]
    [CanvasDisplay(Name = "Delta X")]
    DeltaX,
    [Display(Name = "∆Y")]
    [CanvasDisplay(Name = "Delta Y")]
    DeltaY,
    [Display(Name = "∆Z")]
    [CanvasDisplay(Name = "Delta Z")]
    DeltaZ,
    [Display(Name = "∆XY")]
    [CanvasDisplay(Name = "Delta XY")]
    DeltaXY,
    [Display(Name = "∆XYZ")]
    [CanvasDisplay(Name = "Delta XYZ")]
    DeltaXYZ,
    [Display(Name = "∆ρ")]
    [CanvasDisplay(Name = "Delta Rho")]
    DeltaRho,
    [Display(Name = "∆φ [°]")]
    [CanvasDisplay(Name = "Delta Phi [deg]")]
    DeltaPhi,
    /// <summary>
    /// DeltaLength is the only member whose Display label comes from a Strings resource key.
    /// </summary>
    [Display(ResourceType = typeof(Strings), Name = "DicMapValueType_DeltaLength")]
    [CanvasDisplay(Name = "Delta Length")]
    DeltaLength,
    [Display(Name = "E1 [%]")]
    [CanvasDisplay(Name = "E1 [%]")]
    E1Percent,
    [Display(Name = "E2 [%]")]
    [CanvasDisplay(Name = "E2 [%]")]
    E2Percent,
    [Display(Name = "Ex [%]")]
    [CanvasDisplay(Name = "Ex [%]")]
    ExPercent,
    [Display(Name = "Ey [%]")]
    [CanvasDisplay(Name = "Ey [%]")]
    EyPercent,
    [Display(Name = "Exy [%]")]
    [CanvasDisplay(Name = "Exy [%]")]
    ExyPercent
}
