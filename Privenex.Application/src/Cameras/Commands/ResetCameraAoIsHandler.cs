/*
 * Resets the area of interest of the open camera group and throws when no group is open. A running
 * group is stopped for the reset and restarted afterwards, while a stopped group stays stopped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands
{
    public class ResetCameraAoIsHandler : IQueueableRequestHandler<ResetCameraAoIs>
    {
        #region Fields

        private readonly IDomainApp _app;

        #endregion

        public ResetCameraAoIsHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(ResetCameraAoIs request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
                throw new NullReferenceException("CameraManager");

            // The running state is captured before stopping, so the restart afterwards depends on
            // the state the caller left.
            bool isCameraRunning = _app.CameraManager.IsCameraRunning;
            if (isCameraRunning)
                _app.CameraManager.StopCameras();

            _app.CameraManager.ResetAoi();

            if (isCameraRunning)
                _app.CameraManager.StartCameras();

            return Task.FromResult(0);
        }
    }
}
