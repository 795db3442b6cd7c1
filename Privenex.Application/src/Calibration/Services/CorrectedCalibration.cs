/*
 * Holds a Calibration2D behind ICorrectedCalibration and reports the wrapped calibration's
 * camera-or-pair count as CameraCount.
 */
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;

namespace Privenex.Application.Calibration.Services
{
	public class CorrectedCalibration : ICorrectedCalibration
	{
		internal CorrectedCalibration(Calibration2D calibration)
		{
			Calibration = calibration;
		}

		internal Calibration2D Calibration { get; }

		public int CameraCount => Calibration.CameraOrPairCount;
	}
}
