using System;
using Privenex.Application.Requests.Calibration.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
	// Must be difference in classes because MediatR does only consider the return type, not the request type for selecting the right request handler, thus it would call both request handlers if the name of both requests is GetCameraCalibrationInfo and the return type is the same for both, i.e. CalibrationFileInfoDto
	public class GetCameraCalibrationInfo2D : GetCameraCalibrationInfoBase
	{
		public GetCameraCalibrationInfo2D(string calibrationId, bool queryCameraStatus,
				bool queryMethodNamesReferencingCalibration)
				: base(calibrationId, queryCameraStatus, queryMethodNamesReferencingCalibration)
		{ }
	}

	/// <summary>
	/// Same payload as the 2D request; a separate type so each gets its own handler.
	/// </summary>
	public class GetCameraCalibrationInfo3D : GetCameraCalibrationInfoBase
	{
		public GetCameraCalibrationInfo3D(string calibrationId, bool queryCameraStatus,
				bool queryMethodNamesReferencingCalibration)
				: base(calibrationId, queryCameraStatus, queryMethodNamesReferencingCalibration)
		{ }
	}

	/// <summary>
	/// Shared payload for the 2D and 3D calibration info queries; only subclasses can be sent.
	/// </summary>
	public abstract class GetCameraCalibrationInfoBase : IRequest<CalibrationFileInfoDto>
	{
		/// <summary>
		/// The calibration id must not be null; the two flags choose which extra data is queried.
		/// </summary>
		protected GetCameraCalibrationInfoBase(string calibrationId, bool queryCameraStatus,
			bool queryMethodNamesReferencingCalibration)
		{
			CalibrationId = calibrationId ?? throw new ArgumentNullException(nameof(calibrationId));
			QueryCameraStatus = queryCameraStatus;
			QueryMethodNamesReferencingCalibration = queryMethodNamesReferencingCalibration;
		}

		#region Properties

		public string CalibrationId { get; }

		public bool QueryCameraStatus { get; }

		public bool QueryMethodNamesReferencingCalibration { get; }

		#endregion
	}
}
