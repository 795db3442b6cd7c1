/*
 * MediatR command carrying a list of integer rectangles as camera areas of interest, stored
 * without checks.
 */
using GalriNor.Types.Geometry;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class SetCameraAoIs : IRequest
    {
        public SetCameraAoIs(IReadOnlyList<Rectangle2I> aoi)
        {
            Aoi = aoi;
        }

        public IReadOnlyList<Rectangle2I> Aoi { get; }
    }
}
