/*
 * Command with no payload and no result that pauses the running measurement.
 */
using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands;

public class PauseMeasurement : IRequest
{
}
