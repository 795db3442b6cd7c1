/*
 * Turns anti-aliasing on or off for the open camera group as requested. It throws if no group is
 * open, or if the group reports the feature as unsupported, so that case never reaches
 * SetAntiAliasing.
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
    public class SetCameraAntiAliasingHandler : IQueueableRequestHandler<SetCameraAntiAliasing>
    {
        #region Fields

        private readonly IDomainApp _app;

        #endregion

        public SetCameraAntiAliasingHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(SetCameraAntiAliasing request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
                throw new NullReferenceException("CameraManager");
            if (!_app.CameraManager.IsAntiAliasingSupported)
                throw new InvalidOperationException("The feature is not supported by the connected camera(s).");

            // Unlike area-of-interest changes, the cameras are not stopped around this call.
            _app.CameraManager.SetAntiAliasing(request.IsEnabled);
            return Task.CompletedTask;
        }
    }
}
