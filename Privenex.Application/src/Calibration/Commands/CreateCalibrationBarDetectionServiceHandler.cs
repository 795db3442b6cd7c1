/*
 * Builds a calibration bar detection service for one stored 2D calibration when a queueable
 * request arrives. The handler reads the live camera manager from the domain app, loads the
 * calibration from the image repository and passes both to the new service, together with the
 * repository itself.
 */
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    public class CreateCalibrationBarDetectionServiceHandler : IQueueableRequestHandler<CreateCalibrationBarDetectionService, ICalibrationBarDetectionService>
    {
        private readonly IDomainApp _app;
        private readonly IImageRepository<Calibration2D> _repository;

        public CreateCalibrationBarDetectionServiceHandler(IDomainApp app, IImageRepository<Privenex.Domain.Calibrations.Calibration2D> repository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public Task<ICalibrationBarDetectionService> Handle(CreateCalibrationBarDetectionService request, CancellationToken cancellationToken)
        {
            // The camera manager is read per request, not at construction. A null value means no
            // active camera session, and the request stops before the repository is touched.
            ICameraGroupManager cameraManager = _app.CameraManager;
            if (cameraManager == null)
                throw new InvalidOperationException("Camera manager must be active.");
            if (!_repository.Contains(request.CalibrationId))
                throw new ArgumentException($"Requested calibration '{request.CalibrationId}' not found.");
            var calibration = _repository.Load(request.CalibrationId);
            // This acts on the freshly loaded instance. The service therefore starts from a factor
            // of 1, whatever value the loaded calibration carried.
            calibration.ChangeScaleCompensationFactor(1);
            var service = new CalibrationBarDetectionService(cameraManager, calibration, _repository);
            // All work is synchronous: the returned task is already complete, and the cancellation
            // token is never consulted.
            return Task.FromResult<ICalibrationBarDetectionService>(service);
        }
    }
}
