using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.DigitalOutput
{
    /// <summary>
    /// Gets a value indicating whether digital output is running.
    /// </summary>
    public class IsDigitalOutputRunning : IRequest<bool>
    {
    }
}
