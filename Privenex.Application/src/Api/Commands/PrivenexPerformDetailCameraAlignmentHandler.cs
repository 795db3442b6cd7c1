/*
 * Starts a detail camera alignment for a named 2D calibration after several checks, any of which
 * can throw and stop the request. It checks the license, that the calibration exists, that no
 * method is being computed, that dynamic recording is off, and that the calibration has at least
 * two cameras or pairs. It then closes whatever method is open, choosing the offline or realtime
 * close handler by the method's type. Only after that does it publish a notification carrying the
 * calibration name.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Methods.Commands;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Requests.Calibration.Notifications;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;
using Sentinel.Licensing;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexPerformDetailCameraAlignmentHandler : IApiCommandHandler<PrivenexPerformDetailCameraAlignment>

    {
        private readonly IDomainApp _app;
        private readonly ILicenseManager _licenseManager;
        private readonly IRepository<Calibration2D> _calibrationRepository;
        private readonly ClosePostProcessMethodHandler _closePostProcessMethodHandler;
        private readonly CloseMethodHandler _closeRealtimeMethodHandler;

        public PrivenexPerformDetailCameraAlignmentHandler(IDomainApp app, ILicenseManager licenseManager, IRepository<Calibration2D> calibrationRepository, ClosePostProcessMethodHandler closePostProcessMethodHandler, CloseMethodHandler closeRealtimeMethodHandler)
        {
            _app = app;
            _licenseManager = licenseManager;
            _calibrationRepository = calibrationRepository;
            _closePostProcessMethodHandler = closePostProcessMethodHandler;
            _closeRealtimeMethodHandler = closeRealtimeMethodHandler;
        }

        public async Task Handle(PrivenexPerformDetailCameraAlignment request, CancellationToken cancellationToken)
        {
            // The checks run in order; each failure throws InvalidOperationException, and nothing
            // has been closed or published by that point.
            if (!_licenseManager.IsFeatureAvailable(Feature.SupportDetailAlignment))
                throw new InvalidOperationException("Detail camera alignment is not supported by the current license.");

            if (!_calibrationRepository.Contains(request.CalibrationName))
                throw new InvalidOperationException($"Requested calibration '{request.CalibrationName}' does not exist.");

            if (_app.MethodComputer is not null)
                throw new InvalidOperationException("Cannot perform detail camera alignment while a method is being computed.");

            if (_app.DynamicRecorderGroup is not null)
                throw new InvalidOperationException("Application is in dynamic recording mode.");

            // The calibration is loaded only after the existence check above, and only to read its
            // camera count.
            var calibration = _calibrationRepository.LoadAsReadOnly(request.CalibrationName);
            // A count of 0 or 1 is rejected; a calibration with 2 or more cameras or pairs passes.
            if (calibration.CameraOrPairCount < 2)
                throw new InvalidOperationException($"Calibration '{request.CalibrationName}' does not have enough cameras to perform detail camera alignment.");

            // When no method is open, the close step is skipped and the notification goes out
            // directly.
            if (_app.Method != null)
            {
                await CloseMethodIfOpen(_app.Method!, cancellationToken);
            }

            // The notification is published only after any open method has finished closing.
            EventNotifier.Publish(new PerformDetailCameraAlignmentNotification(request.CalibrationName));
        }

        /// <summary>
        /// Chooses the close handler by the method's runtime type, so both kinds of method end with
        /// nothing open.
        /// </summary>
        private async Task CloseMethodIfOpen(Method method, CancellationToken ct)
        {
            // OfflineMethod goes to the post-process close handler; every other Method type goes
            // to the realtime close handler.
            if (method is OfflineMethod)
            {
                await _closePostProcessMethodHandler.Handle(new Requests.Methods.Commands.ClosePostProcessMethodCommand(method.Id), ct).ConfigureAwait(false);
            }
            else
            {
                await _closeRealtimeMethodHandler.Handle(new CloseMethodCommand(method.Id), ct).ConfigureAwait(false);
            }
        }
    }
}
