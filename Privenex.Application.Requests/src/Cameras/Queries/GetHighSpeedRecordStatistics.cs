/*
 * Parameterless query answered with high-speed record statistics.
 */
using Privenex.Application.Requests.Cameras.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries
{
	public class GetHighSpeedRecordStatistics : IRequest<HighSpeedRecordStatisticsDto>
	{ }
}
