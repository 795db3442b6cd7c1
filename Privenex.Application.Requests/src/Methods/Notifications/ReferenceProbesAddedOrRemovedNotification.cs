/*
 * Notification that carries only the method id; unlike the changed notification, it lists no probe
 * ids.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Notifications
{
    public class ReferenceProbesAddedOrRemovedNotification : INotification
    {
        public string MethodId { get; }

        public ReferenceProbesAddedOrRemovedNotification(string methodId)
        {
            MethodId = methodId;
        }
    }
}
