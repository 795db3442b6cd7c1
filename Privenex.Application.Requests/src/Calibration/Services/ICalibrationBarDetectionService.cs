/*
 * Detects a described calibration bar, either as one extended result or as a list of detected
 * bars.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface ICalibrationBarDetectionService
    {
        CalibrationBarDetectionResultDto TryDetectExt(CalibrationBarDto calibrationBar);

        IReadOnlyList<DetectedCalibrationBarDto> TryDetect(CalibrationBarDto calibrationBar);
    }
}
