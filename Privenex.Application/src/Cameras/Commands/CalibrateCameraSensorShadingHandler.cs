/*
 * Runs shading calibration on the open cameras in a background task. It first checks that a camera
 * manager exists and that it reports support for shading calibration.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Common;
using Privenex.Application.Requests.Cameras.Commands;
using MediatR;

namespace Privenex.Application.Cameras.Commands
{
    /// <summary>
    /// Handler for black and white correction over the camera chip.
    /// </summary>
    public class CalibrateCameraSensorShadingHandler : IRequestHandler<CalibrateCameraSensorShading>
    {
        private readonly IDomainApp _app;

        public CalibrateCameraSensorShadingHandler(IDomainApp app)
        {
            _app = app;
        }

        public async Task Handle(CalibrateCameraSensorShading request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
            {
                // Having no open cameras is reported as a NullReferenceException whose message is
                // the property name.
                throw new NullReferenceException(nameof(_app.CameraManager));
            }

            if (!_app.CameraManager.IsShadingCalibrationSupported)
            {
                throw new InvalidOperationException("Managed cameras do not support shading calibration.");
            }

            // Task.Run keeps the blocking calibration off the caller's thread. The token only
            // stops the work if it is cancelled before the task starts, not a calibration already
            // running.
            await Task.Run(() =>
            {
                _app.CameraManager.CalibrateShading();
            }, cancellationToken);
        }
    }
}
