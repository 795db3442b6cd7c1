/*
 * Base class for a calibration configuration wizard step: it holds the calibration name, length
 * unit and unit distance, loads defaults through the mediator, and validates the input.
 * InitializeCalibrationDefaultsAsync must run before GetCalibrationSettings. A null name means a
 * new calibration: global defaults are used and the existing names are fetched for the uniqueness
 * check. Otherwise the stored grid and camera distance are combined with the global defaults, and
 * the name check is switched off. Subclasses supply the requests for names and calibration info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Calibration.Resources;
using MideNia.Common.Wizard;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps
{
    public abstract class CalibConfigurationVmBase<T> : StepperWizardPageViewModel<T> where T : class, ISharedWizardData
    {
        /// <summary>
        /// Null when editing an existing calibration, which makes GetNameValidationError skip the
        /// duplicate-name test.
        /// </summary>
        private IList<string> _existingCalibrationIds;
        private string _calibrationName;
        private string _lengthUnit;
        private double _unitDistance;
        /// <summary>
        /// Set by InitializeCalibrationDefaultsAsync; GetCalibrationSettings throws while it is
        /// null.
        /// </summary>
        protected CalibrationSettingsDto DefaultSettings;

        protected CalibConfigurationVmBase(IMediator mediator, StepperWizardSharedDataLocator dataLocator, IDialogService dialogService)
            : base(dataLocator, dialogService, mediator)
        {
        }

        protected abstract GetAllCalibrationNamesBase CreateGetAvailableCalibrationNamesRequest();

        public string CalibrationName
        {
            get { return _calibrationName; }
            set
            {
                if (string.Equals(_calibrationName, value, StringComparison.Ordinal))
                    return;

                _calibrationName = value;
                OnPropertyChanged(nameof(CalibrationName));
            }
        }

        public string LengthUnit
        {
            get { return _lengthUnit; }
            set
            {
                if (string.Equals(_lengthUnit, value, StringComparison.Ordinal))
                    return;

                _lengthUnit = value;
                OnPropertyChanged(nameof(LengthUnit));
            }
        }

        public double UnitDistance
        {
            get { return _unitDistance; }
            set
            {
                // Exact floating-point comparison: any different value, however small the
                // difference, raises PropertyChanged.
                if (_unitDistance == value)
                    return;

                _unitDistance = value;
                OnPropertyChanged(nameof(UnitDistance));
            }
        }

        public virtual CalibrationSettingsDto GetCalibrationSettings()
        {
            if (DefaultSettings == null)
            {
                throw new InvalidOperationException("Default grid parameters are not populated.");
            }

            // Starts from DefaultSettings via CreateFrom and overwrites only the grid's unit
            // distance and unit name with the entered values.
            var settings = CalibrationSettingsDto.CreateFrom(DefaultSettings);
            settings.GridInfo.UnitDistance = UnitDistance;
            settings.GridInfo.UnitName = LengthUnit;

            return settings;
        }

        protected virtual async Task InitializeCalibrationDefaultsAsync()
        {
            var globalSettings = await Mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);
            // Whether CalibrationName is null decides between a new calibration and an existing
            // one.
            if (CalibrationName == null)
            {
                DefaultSettings = globalSettings.DefaultSettings;
                var request = CreateGetAvailableCalibrationNamesRequest();
                _existingCalibrationIds = await Mediator.Send(request).ConfigureAwait(true);
            }
            else
            {
                var request = CreateGetCameraCalibrationInfoRequest(CalibrationName);
                var info = await Mediator.Send(request).ConfigureAwait(true);
                // Stored grid and camera distance take precedence; a missing value falls back to
                // the global default, and the remaining options always come from the globals.
                CalibrationGridInfoDto grid = info.CalibrationGrid ?? globalSettings.DefaultSettings.GridInfo;
                DefaultSettings = new CalibrationSettingsDto(grid, globalSettings.DefaultSettings.UseComplexDistortions, info.CameraOriginsDistance ?? globalSettings.DefaultSettings.CamerasDistance)
                {
                    CamerasIndependent = globalSettings.DefaultSettings.CamerasIndependent,
                    MaxUndistortionErrorPx = globalSettings.DefaultSettings.MaxUndistortionErrorPx,
                    GridThickness = globalSettings.DefaultSettings.GridThickness,
                };
                _existingCalibrationIds = null;
            }

            // Unit fields are reset from the defaults, overwriting any values entered earlier.
            LengthUnit = DefaultSettings.GridInfo.UnitName;
            UnitDistance = DefaultSettings.GridInfo.UnitDistance;
        }

        protected abstract GetCameraCalibrationInfoBase CreateGetCameraCalibrationInfoRequest(string calibrationId);

        protected virtual async Task<IEnumerable<CameraModelDto>[]> GetExistingCameraModels(IList<(string deviceName, string cameraId)> cameras)
        {
            return await Mediator.Send(new GetExistingCameraModels(cameras)).ConfigureAwait(true);
        }

        /// <summary>
        /// Gathers every error, one per line; an empty result means the step is valid.
        /// </summary>
        protected override string GetValidationErrors()
        {
            StringBuilder sb = new StringBuilder();
            var nameError = GetNameValidationError(_existingCalibrationIds);
            if (!string.IsNullOrEmpty(nameError))
            {
                sb.AppendLine(nameError);
            }

            if (string.IsNullOrWhiteSpace(LengthUnit))
                sb.AppendLine(Strings.LengthUnitMissing);

            // Zero counts as invalid along with negative distances.
            if (UnitDistance <= 0)
                sb.AppendLine(Strings.WrongUnitDistance);

            return sb.ToString();
        }

        protected virtual string GetNameValidationError(IList<string> existingCalibrationIds)
        {
            // Validation writes the trimmed name back through the setter, so a name with padding
            // raises PropertyChanged here.
            CalibrationName = CalibrationName?.Trim();
            if (string.IsNullOrEmpty(CalibrationName))
            {
                return Strings.CalibrationNameMissing;
            }

            // The match ignores case, so "Cal1" and "cal1" count as duplicates.
            if (existingCalibrationIds != null && existingCalibrationIds.Contains(CalibrationName, StringComparer.InvariantCultureIgnoreCase))
            {
                return Strings.CalibrationNameAlreadyExists;
            }

            return null;
        }

        /// <summary>
        /// Leaves the step as it was before initialization; a later
        /// InitializeCalibrationDefaultsAsync treats it as a new calibration, because
        /// CalibrationName is null.
        /// </summary>
        public override void Cleanup()
        {
            DefaultSettings = null;
            _existingCalibrationIds = null;
            CalibrationName = null;
            LengthUnit = null;
            UnitDistance = 0;
        }
    }
}
