/*
 * Skippable MediatR query for the latest camera images, returned as a disposable list of
 * CameraImageB and optionally limited to given camera ids.
 */
using Privenex.Application.Requests.Cameras.Dtos;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.Cameras.Queries
{
    public class GetLastCameraImages : ISkippableRequest<DisposableList<CameraImageB>>
    {
        #region Constructor

        /// <summary>
        /// Because cameraIds is params, a call with no ids passes an empty array, not null; null
        /// arises only when passed explicitly, as in new GetLastCameraImages(false, null).
        /// </summary>
        public GetLastCameraImages(bool canSkipQueue = false, params string[] cameraIds)
        {
            CanSkipQueue = canSkipQueue;

            CameraIds = cameraIds;
        }

        #endregion Constructor

        #region Methods

        public bool CanSkipQueue { get; }

        /// <summary>
        /// Null means "query images of all cameras".
        /// </summary>
        public string[] CameraIds { get; }

        #endregion Methods
    }
}
