/*
 * MediatR notification carrying one flag that tells handlers whether a source update is needed.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Notifications;

public class DicAreaVisualPropertiesChanged : INotification
{
    public DicAreaVisualPropertiesChanged(bool sourceUpdateNeeded)
    {
        SourceUpdateNeeded = sourceUpdateNeeded;
    }

    public bool SourceUpdateNeeded { get; }
}
