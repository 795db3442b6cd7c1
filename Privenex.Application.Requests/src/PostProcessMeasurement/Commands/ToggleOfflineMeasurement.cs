using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    /// <summary>
    /// Toggles the online/offline measurement mode.
    /// </summary>
    public class ToggleOfflineMeasurement : IRequest
    {
    }
}
