/*
 * MediatR notification with no data; its empty constructor adds nothing.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Notifications;

public class RodLineVisualPropertiesChanged : INotification
{
    public RodLineVisualPropertiesChanged()
    {
    }
}
