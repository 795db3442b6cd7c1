using System.Collections.Generic;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands
{
    /// <summary>
    /// Starts the active input devices.
    /// </summary>
    public class StartActiveInputDevices : IRequest<IReadOnlyList<string>>
    {
    }
}
