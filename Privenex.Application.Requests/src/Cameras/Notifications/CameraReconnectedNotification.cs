using System;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Notifications;

/// <summary>
/// Notification to report on a camera that is disconnected -> connected.
/// The camera is able to capture an image.
/// </summary>
public class CameraReconnectedNotification : INotification
{
    #region Constructor

    public CameraReconnectedNotification(string cameraId, string cameraName)
    {
        // Both values must be non-null, matching the disconnected notification.
        CameraId = cameraId ?? throw new ArgumentNullException(nameof(cameraId));

        // Empty strings pass this check; only null throws.
        CameraName = cameraName ?? throw new ArgumentNullException(nameof(cameraName));
    }

    #endregion Constructor

    #region Methods

    public string CameraId { get; }

    public string CameraName { get; }

    #endregion Methods
}
