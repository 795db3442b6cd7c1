/*
 * Yes-or-no query over either 3D or 2D calibrations, chosen by Is3D.
 */
using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
	public class IsAnyCalibrationOfflineOnly : IRequest<bool>
	{
		public IsAnyCalibrationOfflineOnly(bool is3D) => Is3D = is3D;

		#region Properties

		public bool Is3D { get; }

		#endregion
	}
}
