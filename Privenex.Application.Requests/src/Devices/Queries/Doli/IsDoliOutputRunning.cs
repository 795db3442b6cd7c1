using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.Doli
{
    /// <summary>
    /// Gets a value indicating whether DOLI output is running.
    /// </summary>
    public class IsDoliOutputRunning : IRequest<bool>
    {
    }
}
