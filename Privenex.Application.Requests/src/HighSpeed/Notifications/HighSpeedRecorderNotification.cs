/*
 * MediatR notification, delivered to every registered handler, carrying whether the high-speed
 * recorder is running.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Notifications;

public class HighSpeedRecorderNotification : INotification
{
	public HighSpeedRecorderNotification(bool isRunning)
	{
		IsRunning = isRunning;
	}

    public bool IsRunning { get; }
}
