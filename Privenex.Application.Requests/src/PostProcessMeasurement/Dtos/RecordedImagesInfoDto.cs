/*
 * Holds an image count and a list of AoI rectangles; both must be set in an object initializer.
 */
using GalriNor.Types.Geometry;
using System.Collections.Generic;

namespace Privenex.Application.Requests.PostProcessMeasurement.Dtos;

public class RecordedImagesInfoDto
{
    public required int ImageCount { get; set; }

    public required IReadOnlyList<Rectangle2I> AoIs { get; set; }
}
