/*
 * Picks the canvas image rotation, with None as the zero default.
 */
namespace Privenex.Application.Requests.Methods.Dtos;

public enum ImageCanvasRotationDto
{
    None,
    Left,
    Right
}
