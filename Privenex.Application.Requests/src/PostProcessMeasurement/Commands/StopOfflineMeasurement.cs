/*
 * Parameterless command with no result that stops offline measurement.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    public class StopOfflineMeasurement : IRequest
    {
        public StopOfflineMeasurement() { }
    }
}
