/*
 * Command with no payload and no result that starts a measurement.
 */
using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands;

public class StartMeasurement : IRequest
{
}
