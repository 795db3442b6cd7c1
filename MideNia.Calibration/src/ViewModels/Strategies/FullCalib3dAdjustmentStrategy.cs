/*
 * Supplies the 3D adjustment step with data from the earlier wizard steps of a full calibration:
 * the selected camera pair and the settings from the configuration step, and the computed
 * calibrations from the definition step. Each method reads the step's current property when called
 * and wraps it in a completed task.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.ViewModels.Steps;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MideNia.Calibration.ViewModels.Strategies
{
	public class FullCalib3dAdjustmentStrategy(ICalib3dConfigurationStepVm configurationStepVm,
		ICalib3dDefinitionStepVm definitionStepVm) : ICalib3dAdjustmentStrategy
	{
		/// <summary>
		/// Null step view models are rejected at construction, so the later calls need no null
		/// checks.
		/// </summary>
		private readonly ICalib3dConfigurationStepVm _configurationStepVm = configurationStepVm ?? throw new ArgumentNullException(nameof(configurationStepVm));
		private readonly ICalib3dDefinitionStepVm _definitionStepVm = definitionStepVm ?? throw new ArgumentNullException(nameof(definitionStepVm));

		public Task<IReadOnlyList<ICameraInfo>> GetSelectedCameraInfo()
		{
			return Task.FromResult<IReadOnlyList<ICameraInfo>>(_configurationStepVm.SelectedPairInfo);
		}

		public Task<CalibrationSettingsDto> GetInitialCalibrationSettings()
		{
			return Task.FromResult(_configurationStepVm.GetCalibrationSettings());
		}

		public Task<IReadOnlyList<IComputedCalibration>> GetAdjustedCalibrations()
		{
			return Task.FromResult<IReadOnlyList<IComputedCalibration>>(_definitionStepVm.ComputedCalibrations);
		}
	}
}
