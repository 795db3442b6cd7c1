/*
 * MediatR notification carrying the exception of a failed playback. The exception is stored
 * without a null check.
 */
using MediatR;
using System;

namespace Privenex.Application.Requests.Measurement.Notifications
{
    public class PlaybackFailedNotification : INotification
    {
        public Exception ErrorException { get; }
        public PlaybackFailedNotification(Exception errorException)
        {
            ErrorException = errorException;
        }
    }
}
