/*
 * Notification naming only the method whose computation options changed; it carries none of the
 * new option values.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Notifications
{
    public class MethodComputationOptionsChanged : INotification
    {
        public MethodComputationOptionsChanged(string methodId)
        {
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
