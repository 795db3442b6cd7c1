/*
 * An empty MediatR notification; handlers react to its type alone, since it carries no data.
 */
using MediatR;

namespace MideNia.Common.Canvas.Notifications
{
    public class CanvasSkipNextImageNotification : INotification
    {
    }
}
