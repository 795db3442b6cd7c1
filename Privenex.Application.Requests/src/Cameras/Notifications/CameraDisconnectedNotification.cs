using System;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Notifications;

/// <summary>
/// Notification to report on a camera that is disconnected.
/// Emitted, if a camera fails to capture an image.
/// </summary>
public class CameraDisconnectedNotification : INotification
{
    #region Constructor

    public CameraDisconnectedNotification(string cameraId, string cameraName)
    {
        // Both values must be non-null, though empty strings are accepted.
        CameraId = cameraId ?? throw new ArgumentNullException(nameof(cameraId));
        // The name is required too, so a handler can show it without a null check.
        CameraName = cameraName ?? throw new ArgumentNullException(nameof(cameraName));
    }

    #endregion Constructor

    #region Methods

    public string CameraId { get; }

    public string CameraName { get; }

    #endregion Methods
}
