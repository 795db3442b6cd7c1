/*
 * Creates a legacy simple calibration service. Its inputs are the request's camera info, the
 * camera models unwrapped from the computed models, a grid distance to the reference plane, a
 * length unit name and the app's current camera manager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Cameras;
using System;
using Utility.QueueableRequest;
using GalriNor.Calibration.Intrinsics;

namespace Privenex.Application.Calibration.Commands
{
    public class CreateSimpleCalibrationServiceLegacyHandler : IQueueableRequestHandler<CreateSimpleCalibrationServiceLegacy, ISimpleCalibrationServiceLegacy>
    {
        private readonly IDomainApp _app;

        public CreateSimpleCalibrationServiceLegacyHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<ISimpleCalibrationServiceLegacy> Handle(CreateSimpleCalibrationServiceLegacy request, CancellationToken cancellationToken)
        {
            // The camera manager is passed on exactly as read, and a null value reaches the
            // service constructor unchanged.
            ICameraGroupManager cameraManager = _app.CameraManager;
            // ToList materializes the unwrapped models in request order. Any element that is not a
            // ComputedCameraModel makes Cast throw InvalidCastException.
            List<CameraModel> cameraModels = request.ComputedCameraModels.Cast<ComputedCameraModel>().Select(o => o.CameraModel).ToList();
            var service = new SimpleCalibrationServiceLegacy(
                cameraInfoDtos: request.CameraInfoDtos,
                cameraModels: cameraModels,
                gridDistanceToReferencePlane: request.GridDistanceToReferencePlane,
                lengthUnitName: request.LengthUnitName,
                cameraManager);

            return Task.FromResult<ISimpleCalibrationServiceLegacy>(service);
        }
    }
}
