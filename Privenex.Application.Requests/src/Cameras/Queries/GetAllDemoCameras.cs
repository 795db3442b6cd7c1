/*
 * Parameterless MediatR query answered with a list of DemoCameraDto entries.
 */
using Privenex.Application.Requests.Cameras.Dtos;
using MediatR;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Cameras.Queries;

public class GetAllDemoCameras : IRequest<List<DemoCameraDto>>
{
}
