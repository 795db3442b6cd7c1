/*
 * MediatR query with no parameters whose handler answers with a read-only list of port name
 * strings.
 */
using System.Collections.Generic;

using MediatR;

namespace Privenex.Application.Requests.Devices.Queries;

public class GetAvailablePortNames : IRequest<IReadOnlyList<string>>
{
}
