using MediatR;

using System;

namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Every derived opening, opened, closing and closed notification inherits the non-null
    /// MethodId guarantee from this constructor.
    /// </summary>
    public abstract class MethodNotificationBase : INotification
    {
        protected MethodNotificationBase(string methodId, bool is3D)
        {
            // A null id throws here, before any handler sees the notification.
            MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
            Is3D = is3D;
        }

        /// <summary>
        /// Gets the identifier of the opened method.
        /// </summary>
        public string MethodId { get; }

        /// <summary>
        /// Gets the 3D flag of the opened method.
        /// </summary>
        public bool Is3D { get; }
    }
}
