/*
 * Command with no payload and no result that stops the measurement.
 */
using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands;

public class StopMeasurement : IRequest
{
}
