/*
 * MediatR request with no parameters, answered with a sequence of strings.
 */
using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetCameraModelsFromRepository : IRequest<IEnumerable<string>>
    {
    }
}
