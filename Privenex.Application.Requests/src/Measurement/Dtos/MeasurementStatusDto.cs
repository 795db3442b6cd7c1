/*
 * Immutable status snapshot set once in the constructor. IsRunning is true for Started, Paused and
 * Resumed, so a paused measurement still counts as running. IsStopped checks only Stopped, so any
 * other status makes both false.
 */
using Privenex.Application.Requests.Measurement.Notifications;

namespace Privenex.Application.Requests.Measurement.Dtos
{
    public class MeasurementStatusDto
    {
        public MeasurementStatusDto(bool playbackNotCamera, MeasurementStatusType type)
        {
            PlaybackNotCamera = playbackNotCamera;
            Type = type;
        }

        public bool PlaybackNotCamera { get; }
        public MeasurementStatusType Type { get; }

        public bool IsStopped => Type == MeasurementStatusType.Stopped;
        public bool IsRunning =>
            Type == MeasurementStatusType.Started ||
            Type == MeasurementStatusType.Paused ||
            Type == MeasurementStatusType.Resumed;
    }
}
