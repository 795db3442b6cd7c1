/*
 * MediatR notification, delivered to every registered handler, carrying whether the dynamic
 * recorder is running.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Notifications;

public class DynamicRecorderNotification : INotification
{
    public DynamicRecorderNotification(bool isRunning)
    {
	    IsRunning = isRunning;
    }

    public bool IsRunning { get; }
}
