/*
 * Command with no payload and no result that resumes a paused measurement.
 */
using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands;

public class ResumeMeasurement : IRequest
{
}
