/*
 * Queueable request handlers for calibration. Two of them change stored 2D calibrations: one saves
 * a corrected calibration, and the other reverts a calibration's rod correction. The rest build
 * calibration service objects from request data combined with injected dependencies: the domain
 * app's camera manager, calibration repositories and, for the 3D pose service, a license manager.
 * No handler awaits anything. Each finishes its work synchronously and returns Task.CompletedTask
 * or Task.FromResult, so exceptions are thrown straight out of Handle instead of being stored in a
 * faulted task.
 */
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Common.LinearAlgebra;
using MediatR;
using Sentinel.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    /// <summary>Handles <see cref="SaveRodCalibration"/> command.</summary>
    public class SaveRodCalibrationHandler : IQueueableRequestHandler<SaveRodCalibration>
    {
        /// <summary>
        /// Store that receives the unwrapped corrected calibration.
        /// </summary>
        private readonly IRepository<Calibration2D> _repository;

        /// <summary>Constructs handler.</summary>
        public SaveRodCalibrationHandler(IRepository<Calibration2D> repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }
        /// <summary>Handles <see cref="SaveRodCalibration"/> command.</summary>
        public Task Handle(SaveRodCalibration request, CancellationToken cancellationToken)
        {
            // The request's calibration must be a CorrectedCalibration, and the cast throws
            // InvalidCastException for any other implementation. A null calibration passes the
            // cast but fails on the .Calibration access.
            var calibration = ((CorrectedCalibration)request.Calibration).Calibration;
            // Save runs synchronously, so by the time the completed task is returned the
            // calibration has already been written.
            _repository.Save(calibration);
            return Task.CompletedTask;
        }
    }

    /// <summary>Handles <see cref="RevertRodCalibration"/> command.</summary>
    public class RevertRodCalibrationHandler : IQueueableRequestHandler<RevertRodCalibration>
    {
        private readonly IRepository<Calibration2D> _repository;

        /// <summary>Constructs handler.</summary>
        public RevertRodCalibrationHandler(IRepository<Calibration2D> repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }
        /// <summary>Handles <see cref="RevertRodCalibration"/> command.</summary>
        public Task Handle(RevertRodCalibration request, CancellationToken cancellationToken)
        {
            // The id is checked first, so a missing calibration is reported as an
            // ArgumentException that names the id, before Load is ever called.
            if (!_repository.Contains(request.CalibrationId)) { throw new ArgumentException($"Calibration '{request.CalibrationId}' not found."); }
            var calibration = _repository.Load(request.CalibrationId);
            // Reverting drops the corrective transform and resets the scale compensation to the
            // neutral multiplier 1.0. CreateRodSystemCalibrationServiceHandler applies the same
            // two resets before it starts a rod session.
            calibration.ChangeCorrectiveTransform(null);
            calibration.ChangeScaleCompensationFactor(1.0);
            // Saving makes the reset persist beyond this loaded instance.
            _repository.Save(calibration);
            return Task.CompletedTask;
        }
    }

    /// <summary>Handles <see cref="CreateSimpleCalibrationService"/> request.</summary>
    public class CreateSimpleCalibrationServiceHandler : IQueueableRequestHandler<CreateSimpleCalibrationService, ISimpleCalibrationService>
    {
        private readonly IDomainApp _app;

        /// <summary>Constructs handler.</summary>
        public CreateSimpleCalibrationServiceHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }
        /// <summary>Handles <see cref="CreateSimpleCalibrationService"/> request.</summary>
        public Task<ISimpleCalibrationService> Handle(CreateSimpleCalibrationService request, CancellationToken cancellationToken)
        {
            // Unlike the realtime handlers, this one does not reject a null CameraManager; it
            // passes the value to the service as is.
            var cameraManager = _app.CameraManager;
            // ComputedCameraModels is optional, and the null-conditional passes null through to
            // the service. Otherwise each element must be a CameraModelCalibration, or ToList
            // throws InvalidCastException. For example, two computed entries become a list of
            // their two CameraModel values in the same order.
            var cameraModels = request.ComputedCameraModels?.Cast<CameraModelCalibration>().Select(o => o.CameraModel).ToList();
            var result = new SimpleCalibrationService(request.CameraInfoDtos, cameraModels, request.GridDistanceToReferencePlane, request.LengthUnitName, cameraManager);
            return Task.FromResult<ISimpleCalibrationService>(result);
        }
    }

    /// <summary>Handles <see cref="CreateRealtimeGridCalibrationService"/> request.</summary>
    public class CreateRealtimeGridCalibrationServiceHandler : IQueueableRequestHandler<CreateRealtimeGridCalibrationService, IRealtimeGridCalibrationService>
    {
        private readonly IDomainApp _app;
        private readonly IImageRepository<Calibration2D> _calibrationRepository;

        /// <summary>Constructs handler.</summary>
        public CreateRealtimeGridCalibrationServiceHandler(IDomainApp app, IImageRepository<Calibration2D> calibrationRepository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }
        /// <summary>Handles <see cref="CreateRealtimeGridCalibrationService"/> request.</summary>
        public Task<IRealtimeGridCalibrationService> Handle(CreateRealtimeGridCalibrationService request, CancellationToken cancellationToken)
        {
            // The service is handed the camera manager, so the handler refuses with
            // InvalidOperationException when the app has none.
            var cameraManager = _app.CameraManager ?? throw new InvalidOperationException($"Cameras manager must be active.");
            IReadOnlyList<ICameraModelExt>? cameraModels = null;
            // This is the same unwrapping as in the simple service handler, with an explicit null
            // check; without computed models, cameraModels stays null.
            if (request.ComputedCameraModels != null) { cameraModels = request.ComputedCameraModels.Cast<CameraModelCalibration>().Select(o => o.CameraModel).ToList(); }
            // The image repository is passed to the service together with the camera info, the
            // settings and the manager.
            IRealtimeGridCalibrationService result = new RealtimeGridCalibrationService(request.CameraInfoDtos, request.CalibrationSettings, cameraManager, _calibrationRepository, cameraModels);
            return Task.FromResult(result);
        }
    }

    /// <summary>Handles <see cref="CreateOfflineGridCalibrationService"/> request.</summary>
    public class CreateOfflineGridCalibrationServiceHandler : IQueueableRequestHandler<CreateOfflineGridCalibrationService, IOfflineGridCalibrationService>
    {
        /// <summary>
        /// This handler has no dependencies, and the service is built only from the request's
        /// camera info and settings, with no camera manager or repository.
        /// </summary>
        public Task<IOfflineGridCalibrationService> Handle(CreateOfflineGridCalibrationService request, CancellationToken cancellationToken)
        {
            // This is the only handler here that rejects a null request explicitly.
            if (request == null) { throw new ArgumentNullException(nameof(request)); }
            IOfflineGridCalibrationService result = new OfflineGridCalibrationService(request.CameraInfoDtos, request.CalibrationSettings);
            return Task.FromResult(result);
        }
    }

    /// <summary>Handles <see cref="CreateCompositeCalibrationJoinerService3D"/> request.</summary>
    public class CreateCompositeCalibrationJoinerService3DHandler : IQueueableRequestHandler<CreateCompositeCalibrationJoinerService3D, ICompositeCalibrationJoinerService3D>
    {
        public Task<ICompositeCalibrationJoinerService3D> Handle(CreateCompositeCalibrationJoinerService3D request, CancellationToken cancellationToken)
        {
            // The joiner is built purely from the request's computed calibrations and grid info.
            var result = new CompositeCalibrationJoinerService3D(request.ComputedCalibrations, request.GridInfo);
            return Task.FromResult<ICompositeCalibrationJoinerService3D>(result);
        }
    }

    /// <summary>Handles <see cref="CreateRealtimeCameraPoseCalibrationService3D"/> request.</summary>
    public class CreateRealtimeCameraPoseCalibrationService3DHandler : IQueueableRequestHandler<CreateRealtimeCameraPoseCalibrationService3D, ICameraPoseCalibrationService3D>
    {
        private readonly IDomainApp _app;
        private readonly IImageRepository<Domain.Calibrations.Calibration3D> _calibrationRepository;
        private readonly ILicenseManager _licenseManager;

        /// <summary>Constructs handler.</summary>
        public CreateRealtimeCameraPoseCalibrationService3DHandler(IDomainApp app, IImageRepository<Domain.Calibrations.Calibration3D> calibrationRepository, ILicenseManager licenseManager)
        {
            // These three dependencies are assigned without null checks, unlike the other
            // handlers, so a missing one shows up only as a NullReferenceException inside Handle.
            _app = app;
            _calibrationRepository = calibrationRepository;
            _licenseManager = licenseManager;
        }
        /// <summary>Handles <see cref="CreateRealtimeCameraPoseCalibrationService3D"/> request.</summary>
        public Task<ICameraPoseCalibrationService3D> Handle(CreateRealtimeCameraPoseCalibrationService3D request, CancellationToken cancellationToken)
        {
            // Either of the two 3D license features is enough. The license is checked before the
            // camera manager, so an unlicensed call gets NotSupportedException even when no camera
            // manager is active.
            if (!_licenseManager.IsFeatureAvailable(Feature.Privenex3DExtrinsic) && !_licenseManager.IsFeatureAvailable(Feature.Privenex3DExtrinsicAndTracking)) { throw new NotSupportedException($"Any 3D license is required."); }
            var cameraManager = _app.CameraManager ?? throw new InvalidOperationException($"Cameras manager must be active.");
            // Both stereo cameras' models travel with the stereo info, and the length unit name is
            // passed on for the service's results.
            ICameraPoseCalibrationService3D result = new RealtimeCameraPoseCalibrationService3D(request.StereoCameraInfo, request.Cam0CameraModel, request.Cam1CameraModel, cameraManager, _calibrationRepository, request.LengthUnitName);
            return Task.FromResult(result);
        }
    }
}
