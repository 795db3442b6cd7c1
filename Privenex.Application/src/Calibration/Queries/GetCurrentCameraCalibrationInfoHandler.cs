/*
 * Returns the calibration info of the currently open method as a DTO, using the application's
 * available cameras when assembling it.
 */
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Common;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    public class GetCurrentCameraCalibrationInfoHandler : IQueueableRequestHandler<GetCurrentCameraCalibrationInfo, CalibrationInfoDto>
    {
        private readonly IDomainApp _app;

        public GetCurrentCameraCalibrationInfoHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<CalibrationInfoDto> Handle(GetCurrentCameraCalibrationInfo request, CancellationToken cancellationToken)
        {
            // Throws InvalidOperationException when the request cannot resolve an open method, and
            // again below when that method's config returns no calibration info.
            if (!request.TryGetMethodIdentity(_app, out var method))
                throw new InvalidOperationException("Method must be open.");
            var info = method.MethodConfig.GetCalibrationInfo();
            if (info == null)
                throw new InvalidOperationException("Method does not have loaded calibration.");

            // The assembler is created on each call from AvailableCameras, so each query uses the
            // camera list as it is at that moment.
            var assembler = new CalibrationInfoAssembler(_app.AvailableCameras);
            var dto = assembler.CalibrationInfoToDto(info);
            return Task.FromResult(dto);
        }
    }
}
