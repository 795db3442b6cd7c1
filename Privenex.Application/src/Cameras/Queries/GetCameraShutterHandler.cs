/*
 * Builds one shutter DTO per open camera. Each DTO pairs the camera's current shutter value with
 * its minimum and maximum, taken at the same index from three lists the camera manager returns.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Domain.Common;
using Privenex.Application.Requests.Cameras.Queries;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetCameraShutterHandler : IQueueableRequestHandler<GetCameraShutter, IList<CameraFeatureDto>>
    {
        private readonly IDomainApp _app;

        public GetCameraShutterHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<IList<CameraFeatureDto>> Handle(GetCameraShutter request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
            {
                throw new NullReferenceException(nameof(_app.CameraManager));
            }

            var cameras = _app.CameraManager.Cameras;
            var shutters = _app.CameraManager.GetShutter();
            var minVal = _app.CameraManager.GetShutterMin();
            var maxVal = _app.CameraManager.GetShutterMax();

            // The result length comes from Cameras.Count, and shutters, minVal and maxVal are read
            // at the same index. Element i of each list must therefore belong to camera i.
            var ret = new CameraFeatureDto[cameras.Count];
            for (int i = 0; i < cameras.Count; ++i)
            {
                ret[i] = new CameraFeatureDto(
                    value: shutters[i],
                    min: minVal[i],
                    max: maxVal[i]
                );
            }

            // An array already implements IList, so the cast only fixes the task's type. With zero
            // cameras the result is an empty list.
            return Task.FromResult((IList<CameraFeatureDto>)ret);
        }
    }
}
