/*
 * MediatR notification naming the method whose measured values changed. A null method id throws
 * ArgumentNullException.
 */
using MediatR;
using System;

namespace Privenex.Application.Requests.Measurement.Notifications
{
    public class MeasuredValuesUpdatedNotification : INotification
    {
        public string MethodId { get; }

        public MeasuredValuesUpdatedNotification(string methodId)
        {
            MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
        }
    }
}
