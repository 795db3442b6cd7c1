/*
 * Applies the requested shutter value to the open camera group on a thread-pool task. It throws
 * synchronously if no group is open.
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
    public class SetCameraShutterHandler : IQueueableRequestHandler<SetCameraShutter>
    {
        #region Fields

        private readonly IDomainApp _app;

        #endregion

        public SetCameraShutterHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task Handle(SetCameraShutter message, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
                throw new NullReferenceException("CameraManager");

            return Task.Run(() =>
                {
                    // The value is passed through as given, with no clamping to the cameras'
                    // shutter range as the detection preparation does.
                    _app.CameraManager.SetShutter(message.ShutterMs);
                },
                cancellationToken);
        }
    }
}
