using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.PrivenexApi
{
    /// <summary>
    /// Gets a value indicating whether Privenex API output is running.
    /// </summary>
    public class IsPrivenexOutputRunning : IRequest<bool>
    {
    }
}
