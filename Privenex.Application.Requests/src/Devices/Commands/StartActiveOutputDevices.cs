using System.Collections.Generic;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands
{
    /// <summary>
    /// Starts the active output devices.
    /// </summary>
    public class StartActiveOutputDevices : IRequest<IReadOnlyList<string>>
    {
    }
}
