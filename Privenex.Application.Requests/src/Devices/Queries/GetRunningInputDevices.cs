/*
 * Parameterless MediatR query answered with a read-only list of DTOs for the running input
 * devices.
 */
using System.Collections.Generic;

using Privenex.Application.Requests.Devices.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Devices.Queries;

public class GetRunningInputDevices : IRequest<IReadOnlyList<InputDeviceDto>>
{
}
