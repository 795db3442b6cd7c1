/*
 * MediatR command with no result that names a method and a calibration, plus whether the method is
 * 3D. Neither name is null-checked.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands
{
    public class SwapCalibrationInMethod : IRequest
    {
        public SwapCalibrationInMethod(string methodName, string calibrationName, bool is3dMethod)
        {
            MethodName = methodName;
            CalibrationName = calibrationName;
            Is3dMethod = is3dMethod;
        }

        public string MethodName { get; }
        public string CalibrationName { get; }
        public bool Is3dMethod { get; }
    }
}
