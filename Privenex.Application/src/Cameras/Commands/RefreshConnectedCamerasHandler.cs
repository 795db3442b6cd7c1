/*
 * Re-enumerates cameras for the camera types given in the request, converted to the library's
 * CameraTypes by the global-settings handler's mapping, and passes an empty demo camera list. The
 * enumeration runs on a thread-pool task rather than the caller's thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Settings.Commands;
using Privenex.Domain.Common;
using CameraLibrary.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands
{
    public class RefreshConnectedCamerasHandler : IQueueableRequestHandler<RefreshConnectedCameras>
    {
        #region Fields

        private readonly IDomainApp _app;

        #endregion

        public RefreshConnectedCamerasHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public async Task Handle(RefreshConnectedCameras request, CancellationToken cancellationToken)
        {
            CameraTypes cameraTypes = SetGlobalCameraSettingsHandler.CameraTypesToDomain(request.CameraTypes);

            // Unlike EnumerateCamerasHandler, no stored demo cameras are loaded, so only the
            // requested camera types are enumerated.
            await Task.Run(() => _app.EnumerateCameras(cameraTypes, Array.Empty<Domain.Cameras.DemoCamera>()), cancellationToken).ConfigureAwait(false);
        }
    }
}
