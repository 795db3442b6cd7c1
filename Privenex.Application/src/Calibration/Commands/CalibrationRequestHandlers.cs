/*
 * Further queueable calibration handlers. One reopens a stored 2D calibration for a rod-system
 * session, with its correction cleared. One saves a computed 2D calibration and, when asked to
 * modify an existing one, first checks that the camera list matches the stored calibration's. Two
 * create 3D camera calibration services: the standard grid service is gated by a 3D license and
 * takes its images from the request's provider, while the partial service builds an image provider
 * over the active camera manager. Each handler completes synchronously, and validation failures
 * are thrown before any object is created or saved.
 */
using Privenex.Application.Cameras.Services;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using MediatR;
using Sentinel.Licensing;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    using Domain = Privenex.Domain.Calibrations;

    /// <summary>Handles <see cref="CreateRodSystemCalibrationService"/> request.</summary>
    public class CreateRodSystemCalibrationServiceHandler : IQueueableRequestHandler<CreateRodSystemCalibrationService, IRodSystemCalibrationService>
    {
        private readonly IDomainApp _app;
        private readonly IImageRepository<Domain.Calibration2D> _repository;

        /// <summary>Constructs handler.</summary>
        public CreateRodSystemCalibrationServiceHandler(IDomainApp app, IImageRepository<Domain.Calibration2D> repository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }
        /// <summary>Handles <see cref="CreateRodSystemCalibrationService"/> request.</summary>
        public Task<IRodSystemCalibrationService> Handle(CreateRodSystemCalibrationService request, CancellationToken cancellationToken)
        {
            // The camera manager is checked before the calibration id, so with no active manager
            // the error is InvalidOperationException even for an unknown id.
            var cameraManager = _app.CameraManager ?? throw new InvalidOperationException($"Camera manager must be active.");
            if (!_repository.Contains(request.CalibrationId)) { throw new ArgumentException($"Requested calibration '{request.CalibrationId}' not found."); }
            // The resets below are applied to the loaded object only; this handler does not call
            // Save. The service receives the repository alongside the calibration.
            var calibration = _repository.Load(request.CalibrationId);
            // These are the same neutral values that RevertRodCalibrationHandler writes: a scale
            // compensation of 1.0 and no corrective transform. They give the rod session an
            // uncorrected starting point.
            calibration.ChangeScaleCompensationFactor(1.0);
            calibration.ChangeCorrectiveTransform(null);
            IRodSystemCalibrationService result = new RodSystemCalibrationService(cameraManager, calibration, _repository);
            return Task.FromResult(result);
        }
    }

    /// <summary>Handles <see cref="SaveComputedCalibration2D"/> request.</summary>
    public class SaveComputedCalibration2DHandler : IQueueableRequestHandler<SaveComputedCalibration2D>
    {
        private readonly IRepository<Domain.Calibration2D> _calibrationRepository;

        /// <summary>Constructs handler.</summary>
        public SaveComputedCalibration2DHandler(IRepository<Domain.Calibration2D> calibrationRepository)
        {
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }
        /// <summary>Handles <see cref="SaveComputedCalibration2D"/> request.</summary>
        public Task Handle(SaveComputedCalibration2D request, CancellationToken cancellationToken)
        {
            // The computed calibration must be a ComputedCalibration2D, or the cast throws. Its
            // inner calibration becomes the only entry of a new Calibration2D that takes its name
            // from request.Name.
            var calibration = new Domain.Calibration2D(request.Name, new[] { ((ComputedCalibration2D)request.ComputedCalibration).Calibration });
            // Overwriting an existing calibration is allowed only when the camera ids match the
            // stored ones one for one.
            if (request.ModifyExisting)
            {
                // The stored calibration is looked up by request.Name, so the name doubles as the
                // repository key.
                var existingInfo = _calibrationRepository.LoadAsReadOnly(request.Name).GetCalibrationInfo();
                var newInfo = calibration.GetCalibrationInfo();
                // Counts are compared first so the indexed loop below cannot run past the new
                // list. For example, stored [A, B] against new [A] fails with "Got 1, expected 2".
                if (newInfo.CameraIds.Count != existingInfo.CameraIds.Count) { throw new ArgumentException($"Number of cameras differ; Got {newInfo.CameraIds.Count}, expected {existingInfo.CameraIds.Count}.", nameof(newInfo.CameraIds)); }
                for (int i = 0; i < existingInfo.CameraIds.Count; i++)
                {
                    // The comparison depends on order: stored [A, B] against new [B, A] fails at i
                    // = 0 with "Got B, expected A".
                    if (newInfo.CameraIds[i] != existingInfo.CameraIds[i]) { throw new ArgumentException($"Camera names differs; Got {newInfo.CameraIds[i]}, expected {existingInfo.CameraIds[i]}.", nameof(newInfo.CameraIds)); }
                }
            }
            // When ModifyExisting is false, no comparison is made and the calibration is saved
            // directly.
            _calibrationRepository.Save(calibration);
            return Task.CompletedTask;
        }
    }

    /// <summary>Handles <see cref="CreateStandardGridCalibrationService3D"/> request.</summary>
    public class CreateStandardGridCalibrationService3DHandler : IQueueableRequestHandler<CreateStandardGridCalibrationService3D, IGridCalibrationService3D>
    {
        private readonly IImageRepository<Domain.Calibration3D> _calibrationRepository;
        private readonly ILicenseManager _licenseManager;

        /// <summary>Constructs handler.</summary>
        public CreateStandardGridCalibrationService3DHandler(IImageRepository<Domain.Calibration3D> calibrationRepository, ILicenseManager licenseManager)
        {
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }
        /// <summary>Handles <see cref="CreateStandardGridCalibrationService3D"/> request.</summary>
        public Task<IGridCalibrationService3D> Handle(CreateStandardGridCalibrationService3D request, CancellationToken cancellationToken)
        {
            // This is the same 3D license gate as the realtime pose handler: either feature
            // suffices.
            if (!_licenseManager.IsFeatureAvailable(Feature.Privenex3DExtrinsic) && !_licenseManager.IsFeatureAvailable(Feature.Privenex3DExtrinsicAndTracking)) { throw new NotSupportedException($"Any 3D license is required."); }
            // Only the grid description is taken from the settings.
            CalibrationGridInfoDto gridInfo = request.CalibrationSettings.GridInfo;
            // The images come from the request's provider, whereas the partial handler below
            // builds its own provider from the cameras.
            IGridCalibrationService3D result = new StandardGridCalibrationService3D(request.StereoCameraInfo, gridInfo, request.GridImagesProvider, _calibrationRepository);
            return Task.FromResult(result);
        }
    }

    /// <summary>Handles <see cref="CreatePartialGridCalibrationService3D"/> request.</summary>
    public class CreatePartialGridCalibrationService3DHandler : IQueueableRequestHandler<CreatePartialGridCalibrationService3D, ICameraModelCalibrationService>
    {
        private readonly IDomainApp _app;
        private readonly IImageRepository<Domain.Calibration3D> _calibrationRepository;

        /// <summary>Constructor.</summary>
        public CreatePartialGridCalibrationService3DHandler(IDomainApp app, IImageRepository<Domain.Calibration3D> calibrationRepository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }
        /// <summary>Handles <see cref="CreatePartialGridCalibrationService3D"/> request.</summary>
        public Task<ICameraModelCalibrationService> Handle(CreatePartialGridCalibrationService3D request, CancellationToken cancellationToken)
        {
            // An active camera manager is required because the image provider below reads from it.
            var cameraManager = _app.CameraManager ?? throw new InvalidOperationException($"Cameras manager must be active.");
            // The provider is bound to the single camera in request.CameraInfo.
            IGridImagesProvider gridProvider = new GridImagesCameraProvider(cameraManager, request.CameraInfo);
            // The generic service is specialised to Calibration3D storage. No license check is
            // made in this handler.
            ICameraModelCalibrationService result = new CameraModelCalibrationService<Domain.Calibration3D>(request.CameraInfo, request.GridInfo, gridProvider, _calibrationRepository);
            return Task.FromResult(result);
        }
    }
}
