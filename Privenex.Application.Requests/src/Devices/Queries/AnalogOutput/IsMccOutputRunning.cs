using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.AnalogOutput
{
    /// <summary>
    /// Gets a value indicating whether MCC output device is running.
    /// </summary>
    public class IsMccOutputRunning : IRequest<bool>
    {
    }
}
