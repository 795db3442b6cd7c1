/*
 * Method notification for a failed remote opening; only the non-null method id and the 3D flag are
 * carried.
 */
namespace Privenex.Application.Requests.Methods.Notifications
{
    public class MethodFailedToOpenRemotelyNotification : MethodNotificationBase
    {
        public MethodFailedToOpenRemotelyNotification(string methodId, bool is3D) : base(methodId, is3D) { }
    }
}
