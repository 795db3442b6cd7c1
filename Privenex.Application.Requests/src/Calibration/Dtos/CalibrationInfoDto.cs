/*
 * Summarizes a calibration: its legacy issue flags, the cameras involved and an optional largest
 * coordinate system error in pixels.
 */
using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    public class CalibrationInfoDto
    {
        public LegacyCalibrationIssuesDto Issues { get; set; }

        public List<ICameraInfo> Cameras { get; } = new List<ICameraInfo>();

        public double? MaxCoordinateSystemErrorPx { get; set; }
    }
}
