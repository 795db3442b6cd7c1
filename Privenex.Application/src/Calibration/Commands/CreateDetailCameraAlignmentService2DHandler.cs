/*
 * Creates a 2D detail camera alignment service for a stored calibration. It requires an active
 * camera manager, confirms the calibration ID exists, loads the calibration, resets its scale
 * compensation factor to 1 and wraps it. Unlike the bar detection path, the service receives only
 * the camera manager and the calibration, not the repository.
 */
using Privenex.Application.Calibration.Services;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;

namespace Privenex.Application.Calibration.Commands
{
    public class CreateDetailCameraAlignmentService2DHandler : IQueueableRequestHandler<CreateDetailCameraAlignmentService2D, IDetailCameraAlignmentService2D>
    {
        private readonly IDomainApp _app;
        private readonly IImageRepository<Calibration2D> _repository;

        public CreateDetailCameraAlignmentService2DHandler(IDomainApp app, IImageRepository<Privenex.Domain.Calibrations.Calibration2D> repository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public Task<IDetailCameraAlignmentService2D> Handle(CreateDetailCameraAlignmentService2D request, CancellationToken cancellationToken)
        {
            ICameraGroupManager cameraManager = _app.CameraManager;
            if (cameraManager == null)
                throw new InvalidOperationException("Camera manager must be active.");
            // Checking Contains before Load means a missing ID is reported as an ArgumentException
            // that names it.
            if (!_repository.Contains(request.CalibrationId))
                throw new ArgumentException($"Requested calibration '{request.CalibrationId}' not found.");
            var calibration = _repository.Load(request.CalibrationId);
            calibration.ChangeScaleCompensationFactor(1);

            var service = new DetailCameraAlignmentService2D(cameraManager, calibration);
            // Returns an already completed task; the cancellation token is unused.
            return Task.FromResult<IDetailCameraAlignmentService2D>(service);
        }
    }
}
