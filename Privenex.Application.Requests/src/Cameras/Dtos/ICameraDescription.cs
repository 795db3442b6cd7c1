/*
 * Describes a camera, read-only, by its id, its model name and its maximum resolution.
 */
using GalriNor.Types.Geometry;


namespace Privenex.Application.Requests.Cameras.Dtos
{
    public interface ICameraDescription
    {
        string Id { get; }
        string ModelName { get; }
        Size2I MaxResolution { get; }
    }
}
