/*
 * MediatR notification carrying one flag that tells handlers whether a source update is needed.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Notifications;

public class NetProbeVisualPropertiesChanged : INotification
{
    public NetProbeVisualPropertiesChanged(bool sourceUpdateNeeded)
    {
        SourceUpdateNeeded = sourceUpdateNeeded;
    }

    public bool SourceUpdateNeeded { get; }
}
