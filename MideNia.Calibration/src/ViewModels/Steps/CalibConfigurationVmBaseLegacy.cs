/*
 * Holds the calibration name, length unit and grid unit distance for a configuration step and
 * checks them before the step can proceed. InitializeCalibrationDefaultsAsync loads global
 * settings, then branches on whether CalibrationName is already set. If it is not, it fetches
 * existing names for the uniqueness check; if it is, it rebuilds DefaultSettings from that
 * calibration's stored info. The unit fields are then copied from DefaultSettings.
 * GetCalibrationSettings needs this initialisation, and Cleanup undoes it.
 */
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Common.Wizard;
using MideNia.Calibration.Resources;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps
{
	/// <summary>
	/// Base for calibration configuration steps: a name that must be unique, plus the length unit
	/// and grid unit distance, taken from the global default settings or, for a modified
	/// calibration, from its stored grid.
	/// </summary>
	public abstract class CalibConfigurationVmBaseLegacy<T> : StepperWizardPageViewModel<T>
		where T : class, ISharedWizardData
	{
		protected CalibConfigurationVmBaseLegacy(IMediator mediator, StepperWizardSharedDataLocator dataLocator, IDialogService dialogService)
			: base(dataLocator, dialogService, mediator)
		{}

		/// <summary>
		/// The setter is protected, so only this class and derived classes assign it; comparison is
		/// ordinal, so a change of letter case alone raises a notification.
		/// </summary>
		public string CalibrationName
		{
			get => _calibrationName;
			protected set
			{
				if (string.Equals(_calibrationName, value, StringComparison.Ordinal))
				{
					return;
				}

				_calibrationName = value;
				OnPropertyChanged(nameof(CalibrationName));
			}
		}

		public string LengthUnit
		{
			get => _lengthUnit;
			set
			{
				if (string.Equals(_lengthUnit, value))
				{
					return;
				}

				_lengthUnit = value;
				OnPropertyChanged(nameof(LengthUnit));
			}
		}

		public double UnitDistance
		{
			get => _unitDistance;
			set
			{
				if (_unitDistance == value)
				{
					return;
				}

				_unitDistance = value;
				OnPropertyChanged(nameof(UnitDistance));
			}
		}

		protected abstract GetAllCalibrationNamesBase CreateGetAvailableCalibrationNamesRequest();

		protected abstract GetCameraCalibrationFileInfoBase CreateGetCameraCalibrationInfoRequest(string calibrationId);

		/// <summary>
		/// Throws until InitializeCalibrationDefaultsAsync has run, and again after Cleanup;
		/// otherwise it overwrites the grid unit name and distance with the user's edited values.
		/// </summary>
		public virtual CalibrationSettingsDto GetCalibrationSettings()
		{
			if (DefaultSettings == null)
			{
				throw new InvalidOperationException("Default grid parameters are not populated.");
			}

			var settings = CalibrationSettingsDto.CreateFrom(DefaultSettings);

			settings.GridInfo.UnitDistance = UnitDistance;
			settings.GridInfo.UnitName = LengthUnit;
			return settings;
		}

		protected virtual async Task InitializeCalibrationDefaultsAsync()
		{
			GlobalCalibrationSettingsDto calibrationSettings = await Mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);
			DefaultSettings = calibrationSettings.DefaultSettings;

			// A null name means a new calibration, so the names already in use are fetched for the
			// duplicate check.
			if (CalibrationName == null)
			{
				GetAllCalibrationNamesBase requestExisting = CreateGetAvailableCalibrationNamesRequest();
				_existingCalibrationIds = await Mediator.Send(requestExisting).ConfigureAwait(true);
			}
			else
			{
				//refreshing existing camera id-s is no needed, since it would not be changed
				_existingCalibrationIds = null;

				// A modified calibration starts from its stored grid and camera origins distance,
				// falling back to the global values where they are unknown.
				var info = await Mediator.Send(CreateGetCameraCalibrationInfoRequest(CalibrationName)).ConfigureAwait(true);
				DefaultSettings = new CalibrationSettingsDto(info.CalibrationGrid ?? calibrationSettings.DefaultSettings.GridInfo,
					calibrationSettings.DefaultSettings.UseComplexDistortions, info.CameraOriginsDistance ?? calibrationSettings.DefaultSettings.CamerasDistance)
				{
					MaxUndistortionErrorPx = calibrationSettings.DefaultSettings.MaxUndistortionErrorPx,
					GridThickness = calibrationSettings.DefaultSettings.GridThickness,
					SpecimenThickness = calibrationSettings.DefaultSettings.SpecimenThickness,
					CamerasIndependent = calibrationSettings.DefaultSettings.CamerasIndependent
				};
			}

			// Runs on both paths: a new calibration shows the global grid units, and a modified
			// one shows its stored grid units when known.
			LengthUnit = DefaultSettings.GridInfo.UnitName;
			UnitDistance = DefaultSettings.GridInfo.UnitDistance;
		}

		protected virtual async Task<IEnumerable<CameraModelDto>[]> GetExistingCameraModels(IList<(string cameraId, string modelId)> cameras)
		{
			return await Mediator.Send(new GetExistingCameraModelsLegacy(cameras)).ConfigureAwait(true);
		}

		/// <summary>
		/// Each failed check adds one line, and an empty string means valid; for example, a blank
		/// name with UnitDistance 0 gives two lines.
		/// </summary>
		protected override string GetValidationErrors()
		{
			StringBuilder errors = new StringBuilder();
			string nameError = GetNameValidationError(_existingCalibrationIds);
			if (!string.IsNullOrEmpty(nameError))
			{
				errors.AppendLine(nameError);
			}

			if (string.IsNullOrWhiteSpace(LengthUnit))
			{
				errors.AppendLine(Strings.LengthUnitMissing);
			}

			// Rejects zero as well as negative distances.
			if (UnitDistance <= 0)
			{
				errors.AppendLine(Strings.WrongUnitDistance);
			}

			return errors.ToString();
		}

		/// <summary>
		/// Trims and stores the name first, which can raise a CalibrationName change. Duplicates
		/// match ignoring case, so "Grid" clashes with an existing "grid"; a null list, as for a
		/// modified calibration, skips that check.
		/// </summary>
		protected virtual string GetNameValidationError(IList<string> existingCalibrationIds)
		{
			CalibrationName = CalibrationName?.Trim();
			if (string.IsNullOrEmpty(CalibrationName))
			{
				return Strings.CalibrationNameMissing;
			}

			if (existingCalibrationIds != null && existingCalibrationIds.Contains(CalibrationName, StringComparer.OrdinalIgnoreCase))
			{
				return Strings.CalibrationNameAlreadyExists;
			}

			return null;
		}

		/// <summary>
		/// Clearing CalibrationName makes the next initialisation treat the step as a new
		/// calibration.
		/// </summary>
		public override void Cleanup()
		{
			DefaultSettings = null;

			_existingCalibrationIds = null;

			CalibrationName = null;

			LengthUnit = null;

			UnitDistance = 0;
		}

		/// <summary>
		/// Assigned by InitializeCalibrationDefaultsAsync and read by GetCalibrationSettings and
		/// derived steps.
		/// </summary>
		protected CalibrationSettingsDto DefaultSettings;
		private IList<string> _existingCalibrationIds;
		private string _calibrationName;
		private string _lengthUnit;
		private double _unitDistance;
	}
}
