/*
 * Requests the calibration info for one method. It also implements IMethodSpecificRequest with the
 * same response type, keyed by MethodId.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Common.Requests;

using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetCurrentCameraCalibrationInfo : IRequest<CalibrationInfoDto>, IMethodSpecificRequest<CalibrationInfoDto>
    {
        public GetCurrentCameraCalibrationInfo(string methodId)
        {
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
