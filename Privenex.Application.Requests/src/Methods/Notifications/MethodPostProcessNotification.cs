/*
 * Abstract base for post-process method notifications, adding nothing beyond the non-null method
 * id and the 3D flag.
 */
namespace Privenex.Application.Requests.Methods.Notifications
{
    public abstract class MethodPostProcessNotification : MethodNotificationBase
    {
        protected MethodPostProcessNotification(string methodId, bool is3D) : base(methodId, is3D)
        {
        }
    }
}
