using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.HpVideoOutput
{
    /// <summary>
    /// Gets a value indicating whether HP video output is running.
    /// </summary>
    public class IsHpVideoOutputRunning : IRequest<bool>
    {
    }
}
