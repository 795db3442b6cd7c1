/*
 * MediatR query answered with an array of camera ids. The OnlySynchronizableCameras flag, fixed at
 * construction, is passed to the handler.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries
{
    public class GetConnectedCameraIds : IRequest<string[]>
    {
        #region Constructor

        public GetConnectedCameraIds(bool onlySynchronizableCameras) => OnlySynchronizableCameras = onlySynchronizableCameras;

        #endregion Constructor

        #region Methods

        public bool OnlySynchronizableCameras { get; }

        #endregion Methods
    }
}
