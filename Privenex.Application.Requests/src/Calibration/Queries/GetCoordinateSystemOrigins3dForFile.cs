using GalriNor.Types;
using GalriNor.Types.Geometry;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
	/// <summary>
	/// Returns the 3D coordinate system origins stored in one calibration file.
	/// </summary>
	public class GetCoordinateSystemOrigins3dForFile : IRequest<Point3D[]>
	{
		public GetCoordinateSystemOrigins3dForFile(string calibrationFileId)
		{
			CalibrationFileId = calibrationFileId;
		}

		#region Properties

		/// <summary>
		/// Name of calibration file that contains all calibrations.
		/// </summary>
		public string CalibrationFileId { get; }

		#endregion
	}
}
