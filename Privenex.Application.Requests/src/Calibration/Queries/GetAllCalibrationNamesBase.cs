/*
 * Abstract MediatR request whose handlers answer with a list of names.
 */
using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public abstract class GetAllCalibrationNamesBase : IRequest<List<string>>
    {
    }
}
