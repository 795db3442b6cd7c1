/*
 * Empty MediatR notification; publishing it is by itself the signal that the high-speed image
 * source changed.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Notifications;

public class HighSpeedImageSourceChangedNotification : INotification
{
}
