/*
 * Plain settings for calibration bar detection: lights on or off, shutter time in milliseconds,
 * line spacing and bar size.
 */
namespace Privenex.Application.Requests.Calibration.Dtos
{
    public class CalibrationBarDetectionSettingsDto
    {
        public bool LightsOnNotOff { get; set; }

        public double ShutterTimeMs { get; set; }

        public double LineSpacing { get; set; }

        public double BarDiameterOrThickness { get; set; }
    }
}
