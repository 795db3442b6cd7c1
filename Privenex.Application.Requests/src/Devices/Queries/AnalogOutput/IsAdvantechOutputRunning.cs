using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.AnalogOutput
{
    /// <summary>
    /// Gets a value indicating whether Advantech output device is running.
    /// </summary>
    public class IsAdvantechOutputRunning : IRequest<bool>
    {
    }
}
