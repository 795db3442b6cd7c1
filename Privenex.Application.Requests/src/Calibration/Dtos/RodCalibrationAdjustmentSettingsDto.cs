/*
 * Mutable rod calibration adjustment settings: a lighting flag, shutter time, line spacing, bar
 * size and maximum RMS error.
 */
namespace Privenex.Application.Requests.Calibration.Dtos
{
	public class RodCalibrationAdjustmentSettingsDto
	{
		#region Properties

		public bool LightsOnNotOff { get; set; }

		public double
			ShutterTimeMs { get; set; }

		public double LineSpacing { get; set; }

		public double BarDiameterOrThickness { get; set; }

		public double MaxRmsError { get; set; }

		#endregion
	}
}
