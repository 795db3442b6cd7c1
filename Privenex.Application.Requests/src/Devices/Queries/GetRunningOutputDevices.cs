/*
 * Parameterless MediatR query answered with a read-only list of DTOs for the running output
 * devices.
 */
using System.Collections.Generic;

using Privenex.Application.Requests.Devices.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Devices.Queries;

public class GetRunningOutputDevices : IRequest<IReadOnlyList<OutputDeviceDto>>
{
}
