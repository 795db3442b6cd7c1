/*
 * Empty MediatR notification that signals a change to the camera or image setup.
 */
using MediatR;

namespace MideNia.Common.Notifications
{
    public class CameraOrImageSetupChanged : INotification
    {
    }
}
