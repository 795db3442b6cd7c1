/*
 * Command with no payload and no result that switches the measurement between running and stopped.
 */
using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands;

public class ToggleMeasurement : IRequest
{
}
