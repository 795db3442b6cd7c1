/*
 * Selects how mesh points are detected for a DIC area: one polygon's boundary alone, one polygon
 * with inner points, or joined polygons with inner points, each labeled by a Strings key.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos;

public enum DicAreaMeshDetectionModeDto
{
    [Display(ResourceType = typeof(Strings), Name = "DicAreaMeshDetectionMode_SinglePolygonBoundaryOnly")]
    SinglePolygonBoundaryOnly,
    [Display(ResourceType = typeof(Strings), Name = "DicAreaMeshDetectionMode_SinglePolygonWithInnerPoints")]
    SinglePolygonWithInnerPoints,
    [Display(ResourceType = typeof(Strings), Name = "DicAreaMeshDetectionMode_JoinedPolygonsWithInnerPoints")]
    JoinedPolygonsWithInnerPoints
}
