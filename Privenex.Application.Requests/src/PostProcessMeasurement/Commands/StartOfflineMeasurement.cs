/*
 * Parameterless command with no result that starts offline measurement.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    public class StartOfflineMeasurement : IRequest
    {
        public StartOfflineMeasurement() { }
    }
}
