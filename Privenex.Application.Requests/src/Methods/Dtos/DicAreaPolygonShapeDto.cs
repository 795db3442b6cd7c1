/*
 * Selects the outline shape of a DIC area polygon, labeled through Strings resource keys.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum DicAreaPolygonShapeDto
{
    /// <summary>
    /// Rectangle is value 0, the default; Free is last, with value 3.
    /// </summary>
    [Display(ResourceType = typeof(Strings), Name = "DicAreaPolygonShape_Rectangle")]
    Rectangle,
    [Display(ResourceType = typeof(Strings), Name = "DicAreaPolygonShape_CircumscribedEllipse")]
    CircumscribedEllipse,
    [Display(ResourceType = typeof(Strings), Name = "DicAreaPolygonShape_InscribedEllipse")]
    InscribedEllipse,
    [Display(ResourceType = typeof(Strings), Name = "DicAreaPolygonShape_Free")]
    Free
}
