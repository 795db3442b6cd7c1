/*
 * Command with no result that swaps the calibration in a record. It is addressed by method name,
 * record name and calibration name plus a 3D flag, and none of these values is validated.
 */
using MediatR;


namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    public class SwapCalibrationInRecord : IRequest
    {
        public SwapCalibrationInRecord(string methodName, string recordName, string calibrationName, bool is3dMethod)
        {
            MethodName = methodName;
            RecordName = recordName;
            CalibrationName = calibrationName;
            Is3dMethod = is3dMethod;
        }

        public string MethodName { get; }
        public string RecordName { get; }
        public string CalibrationName { get; }
        public bool Is3dMethod { get; }
    }
}
