/*
 * Parameterless MediatR query answered with a list of integer rectangles.
 */
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries
{
    public class GetCameraAoIs : IRequest<IList<Rectangle2I>>
    {
    }
}
