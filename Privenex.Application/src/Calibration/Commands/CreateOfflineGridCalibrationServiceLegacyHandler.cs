/*
 * Builds a legacy offline grid calibration service from the request's camera info, its computed
 * camera models and its calibration settings. Before construction, each computed model is
 * unwrapped to its underlying CameraModel.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    public class CreateOfflineGridCalibrationServiceLegacyHandler : IQueueableRequestHandler<CreateOfflineGridCalibrationServiceLegacy, IOfflineGridCalibrationServiceLegacy>
    {
        public Task<IOfflineGridCalibrationServiceLegacy> Handle(CreateOfflineGridCalibrationServiceLegacy request, CancellationToken cancellationToken)
        {
            if (request is null)
                throw new ArgumentNullException(nameof(request));
            
            // Cast throws InvalidCastException if any element is not a ComputedCameraModel.
            // ToArray fixes the unwrapped models in request order before the service receives
            // them.
            var cameraModels = request.ComputedCameraModels.Cast<ComputedCameraModel>().Select(o => o.CameraModel).ToArray();
            var service = new OfflineGridCalibrationServiceLegacy(request.CameraInfoDtos, cameraModels, request.CalibrationSettings);
            return Task.FromResult<IOfflineGridCalibrationServiceLegacy>(service);
        }
    }
}
