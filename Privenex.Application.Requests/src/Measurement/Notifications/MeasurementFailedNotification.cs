/*
 * MediatR notification carrying the exception of a failed measurement. The exception is stored
 * without a null check.
 */
using MediatR;
using System;

namespace Privenex.Application.Requests.Measurement.Notifications
{
    public class MeasurementFailedNotification : INotification
    {
        public MeasurementFailedNotification(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; }
    }
}
