using MediatR;

namespace Privenex.Application.Requests.Devices.Notifications
{
    /// <summary>
    /// A notification that saving a video is finished.
    /// </summary>
    public class RemoteSaveVideoFinished : INotification
    {
        /// <summary>
        /// False when the video could not be saved; sent after RemoteSaveVideoStarting.
        /// </summary>
        public RemoteSaveVideoFinished(bool success)
        {
            Success = success;
        }

        /// <summary>
        /// Gets a value indicating whether the video was successfully saved.
        /// </summary>
        public bool Success { get; }
    }
}
