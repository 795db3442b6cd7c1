/*
 * Names measurement states, numbered by declaration order from 0 for Starting to 6 for Error.
 */
namespace Privenex.Application.Requests.Measurement.Notifications;

public enum MeasurementStatusType
{
    Starting,
    Started,
    Paused,
    Resumed,
    Stopping,
    Stopped,
    Error,
}
