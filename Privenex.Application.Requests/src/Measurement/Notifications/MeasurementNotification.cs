/*
 * MediatR notification reporting a measurement status change, along with playback-versus-camera
 * and realtime flags. IsRunning counts Started, Paused and Resumed, while IsStopped matches only
 * Stopped.
 */
using MediatR;
using System;

namespace Privenex.Application.Requests.Measurement.Notifications
{
    public class MeasurementNotification : INotification
    {
        public bool PlaybackNotCamera { get; }
        public MeasurementStatusType Status { get; }
        public bool IsRealtimeMeasurement { get; }

        public bool IsStopped => Status == MeasurementStatusType.Stopped;
        public bool IsRunning =>
            Status == MeasurementStatusType.Started ||
            Status == MeasurementStatusType.Paused ||
            Status == MeasurementStatusType.Resumed;

        public MeasurementNotification(bool playbackNotCamera, MeasurementStatusType status, bool isRealtimeMeasurement)
        {
            PlaybackNotCamera = playbackNotCamera;
            Status = status;
            IsRealtimeMeasurement = isRealtimeMeasurement;
        }

        /// <summary>
        /// The text leaves out IsRealtimeMeasurement and labels Status as Type.
        /// </summary>
        public override string ToString() => $"{nameof(MeasurementNotification)}: PlaybackNotCamera={PlaybackNotCamera} Type={Status}";
    }
}
