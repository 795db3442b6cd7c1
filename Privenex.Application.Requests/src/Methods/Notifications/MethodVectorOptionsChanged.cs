using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notification that the Vector options changed
    /// </summary>
    public class MethodVectorOptionsChanged : INotification
    {
        /// <summary>
        /// Both arguments are required and throw ArgumentNullException when null, so handlers can
        /// read VectorOptions without a null check.
        /// </summary>
        public MethodVectorOptionsChanged(string methodId, MethodVectorOptionsDto vectorOptions)
        {
            MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
            VectorOptions = vectorOptions ?? throw new ArgumentNullException(nameof(vectorOptions));
        }

        public string MethodId { get; }

        /// <summary>
        /// Gets the current Vector Options of the method.
        /// </summary>
        public MethodVectorOptionsDto VectorOptions { get; }
    }
}
