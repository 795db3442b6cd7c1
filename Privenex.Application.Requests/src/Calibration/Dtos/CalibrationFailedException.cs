using System;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    /// <summary>
    /// A calibration step (e.g. a calibration bar detection) did not give a usable result.
    /// </summary>
    public class CalibrationFailedException : Exception
    {
        public CalibrationFailedException(string message)
            : base(message)
        {
        }
    }
}
