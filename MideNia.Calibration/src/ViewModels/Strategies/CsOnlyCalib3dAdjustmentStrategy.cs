/*
 * Supplies the 3D adjustment step with cameras, settings and calibrations taken from an already
 * stored calibration, identified by its original id, instead of from earlier wizard steps. Every
 * method sends fresh mediator queries, so each result reflects the stored data at the time of the
 * call.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MideNia.Calibration.ViewModels.Strategies
{
	public class CsOnlyCalib3dAdjustmentStrategy(IMediator mediator, string originalCalibrationId) : ICalib3dAdjustmentStrategy
	{
		/// <summary>
		/// Both constructor arguments are checked here, and a null argument throws
		/// ArgumentNullException on construction.
		/// </summary>
		private readonly IMediator _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
		private readonly string _originalCalibrationId = originalCalibrationId ?? throw new ArgumentNullException(nameof(originalCalibrationId));

		public async Task<IReadOnlyList<ICameraInfo>> GetSelectedCameraInfo()
		{
			var lastCalibrationInfo = await _mediator.Send(
				new GetCameraCalibrationInfo3D(_originalCalibrationId, false, false)).ConfigureAwait(true);

			// Only stereo camera entries are kept; any other camera info types in the stored
			// calibration are dropped.
			return lastCalibrationInfo.GetCameraInfos().OfType<StereoCameraInfoDto>().ToList();
		}

		public async Task<CalibrationSettingsDto> GetInitialCalibrationSettings()
		{
			var calibrationInfo = await _mediator.Send(
				new GetCameraCalibrationInfo3D(_originalCalibrationId, false, false)).ConfigureAwait(true);

			// Without a stored grid no settings can be built, so this throws instead of
			// substituting a default.
			if (calibrationInfo.CalibrationGrid is null)
			{
				throw new NotSupportedException("Logic error - 3D calibration infos are expected to have calibration grid info as a part of them.");
			}

			var settingsDto = await _mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);

			// The grid, and the camera origin distance when one is stored, come from the stored
			// calibration; all other values come from the global default settings. Example: a
			// stored distance of null falls back to DefaultSettings.CamerasDistance.
			return new CalibrationSettingsDto(
					gridInfo: calibrationInfo.CalibrationGrid,
					settingsDto.DefaultSettings.UseComplexDistortions,
					calibrationInfo.CameraOriginsDistance ?? settingsDto.DefaultSettings.CamerasDistance)
			{
				CamerasIndependent = settingsDto.DefaultSettings.CamerasIndependent,
				MaxUndistortionErrorPx = settingsDto.DefaultSettings.MaxUndistortionErrorPx,
				GridThickness = settingsDto.DefaultSettings.GridThickness
			};
		}

		public async Task<IReadOnlyList<IComputedCalibration>> GetAdjustedCalibrations()
		{
			// Loads the stored stereo calibrations that the adjustment starts from.
			return await _mediator.Send(new GetStereoCalibrationsForAdjustment(_originalCalibrationId)).ConfigureAwait(true);
		}
	}
}
