/*
 * Base view model for the wizard step where a method is named, described and tied to a
 * calibration, with subclasses supplying the DTO and three data lookups. On first activation it
 * loads existing method names and starts a background load of calibrations whose cameras are all
 * connected. Choosing a calibration starts a tracked task that clears and then refills the length
 * unit name from that calibration's info. Validation trims the name and rejects an empty name, a
 * name already in use ignoring case, or no calibration. Cleanup resets entered values and lists so
 * the step can be reused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Wizard;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Nito.Mvvm;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.MethodDefinition.ViewModels.Steps
{
    public abstract class MethodDescriptionStepVm<T> : StepperWizardPageViewModel<T>,
                                                       IMethodDescriptionStepVm
        where T : class, ISharedWizardData
    {
        private CalibrationFileInfoDto _selectedCalibrationFileInfo;
        private string _methodName;
        private NotifyTask _updateCalibrationNotifyTask;
        private NotifyTask _calibrationsNotifyTask;
        public ObservableCollection<CalibrationFileInfoDto> CalibrationFileInfos { get; } = new ObservableCollection<CalibrationFileInfoDto>();

        /// <summary>
        /// Starts as an empty list so validation before activation finds no duplicates instead of
        /// failing on a null sequence.
        /// </summary>
        private IReadOnlyList<string> _existingMethodNames = new List<string>();

        protected MethodDescriptionStepVm(IDialogService dialogService, IMediator mediator, StepperWizardSharedDataLocator dataLocator) : base(dataLocator, dialogService, mediator)
        {
        }

        public abstract MethodConfigDtoBase CreateDto();

        public string MethodName
        {
            get => _methodName;
            set
            {
                // Ordinal comparison, so a change in case alone still counts as a change and
                // raises the notification.
                if(string.Equals(_methodName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _methodName = value;
                OnPropertyChanged(nameof(MethodName));
            }
        }

        public NotifyTask UpdateCalibrationNotifyTask
        {
            get => _updateCalibrationNotifyTask;
            private set
            {
                if(Equals(_updateCalibrationNotifyTask, value))
                {
                    return;
                }

                _updateCalibrationNotifyTask = value;
                OnPropertyChanged(nameof(UpdateCalibrationNotifyTask));
            }
        }

        public CalibrationFileInfoDto SelectedCalibrationFileInfo
        {
            get => _selectedCalibrationFileInfo;
            set
            {
                if(Equals(_selectedCalibrationFileInfo, value))
                {
                    return;
                }

                _selectedCalibrationFileInfo = value;
                OnPropertyChanged(nameof(SelectedCalibrationFileInfo));
                // Wraps the unit lookup in a NotifyTask so its running and faulted state can be
                // bound, with Log attached for failures.
                UpdateCalibrationNotifyTask = NotifyTask.Create(UpdateSelectedCalibration(value)).WithLogger(Log);
            }
        }

        private async Task UpdateSelectedCalibration(FileInfoDto selectedCalibrationFileInfo)
        {
            // Cleared first so the previous calibration's unit is not shown while the lookup runs
            // or after the selection is cleared.
            LengthUnitName = null;

            if(selectedCalibrationFileInfo == null)
            {
                return;
            }

            // ConfigureAwait(true) resumes on the captured context, so LengthUnitName is set back
            // on the thread that started the lookup.
            var calibration = await this.GetCameraCalibrationInfo(selectedCalibrationFileInfo.Name).ConfigureAwait(true);

            LengthUnitName = calibration.UnitName;
        }

        public NotifyTask CalibrationsNotifyTask
        {
            get => _calibrationsNotifyTask;
            private set
            {
                if(Equals(_calibrationsNotifyTask, value))
                {
                    return;
                }

                _calibrationsNotifyTask = value;
                OnPropertyChanged(nameof(CalibrationsNotifyTask));
            }
        }

        protected abstract Task<List<FileInfoDto>> GetAvailableCalibrationFileInfos();

        protected abstract Task<CalibrationFileInfoDto> GetCameraCalibrationInfo(string calibrationName);

        protected abstract Task<IReadOnlyList<string>> GetExistingMethodNames();

        private async Task UpdateAvailableCalibrationFileInfosAsync()
        {
            // Cleared before awaiting so old entries vanish immediately; Cast throws
            // InvalidCastException if any returned item is not a CalibrationFileInfoDto.
            CalibrationFileInfos.Clear();
            var availableCalibrationsDtos = await GetAvailableCalibrationFileInfos().ConfigureAwait(true);
            // Only calibrations with AllCamerasConnected are offered; the rest are dropped.
            CalibrationFileInfos.AddRange(availableCalibrationsDtos.Cast<CalibrationFileInfoDto>().Where(cal => cal.AllCamerasConnected));
        }

        protected override async Task OnActivateAsync(bool initialize)
        {
            // Work happens only on the initializing activation; later activations keep the loaded
            // names and calibration list.
            if(initialize)
            {
                // Names are awaited before the calibration load starts, so duplicate checks use
                // them once activation completes.
                var ids = await this.GetExistingMethodNames().ConfigureAwait(true);
                _existingMethodNames = ids;
                // A failed load is logged together with the GetAvailableCalibrationsFailed
                // resource message.
                CalibrationsNotifyTask = NotifyTask.Create(UpdateAvailableCalibrationFileInfosAsync).WithLogger(Log, MideNia.Common.Resources.Strings.GetAvailableCalibrationsFailed);
            }
        }

        /// <summary>
        /// This step needs no AOI reset, no camera synchronization and, below, requests no camera
        /// ids.
        /// </summary>
        protected override bool IsResetAoiRequired => false;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            return Task.FromResult<IReadOnlyList<string>>(new List<string>());
        }

        /// <summary>
        /// Deactivation does nothing, whether or not the step is committed.
        /// </summary>
        protected override Task OnDeactivateAsync(bool commit)
        {
            return Task.CompletedTask;
        }

        protected override string GetValidationErrors()
        {
            // The trimmed value is written back, so "  Tensile A " becomes "Tensile A" and a
            // property change is raised.
            MethodName = MethodName?.Trim();

            var sb = new StringBuilder();

            // An empty name after trimming reports it missing; otherwise the name is checked
            // ignoring case, so "Test" fails when "test" already exists.
            if(string.IsNullOrEmpty(MethodName))
            {
                sb.AppendLine(Resources.Strings.MethodNameMissing);
            }
            else if(_existingMethodNames.Contains(MethodName, StringComparer.OrdinalIgnoreCase))
            {
                sb.AppendLine(Resources.Strings.MethodNameExistsPeriod);
            }

            if(SelectedCalibrationFileInfo == null)
            {
                sb.AppendLine(Resources.Strings.CalibrationNotSelected);
            }

            // Messages are newline-separated; with no problems the result is an empty string.
            return sb.ToString();
        }

        protected override bool ConfirmDiscard { get => false; }

        public override void Cleanup()
        {
            // Clearing SelectedCalibrationFileInfo below also starts an update task, which clears
            // LengthUnitName again and returns at once on null.
            MethodName = null;
            LengthUnitName = null;
            MethodNotes = null;
            SelectedCalibrationFileInfo = null;
            _existingMethodNames = new List<string>();
            CalibrationFileInfos.Clear();
        }

        private decimal _specimenThicknessOrDiameter;

        public decimal SpecimenThicknessOrDiameter
        {
            get => _specimenThicknessOrDiameter;
            set
            {
                if(decimal.Equals(_specimenThicknessOrDiameter, value))
                {
                    return;
                }

                _specimenThicknessOrDiameter = value;

                // DistanceToMeasuringPlane is derived from this value, so its change is raised as
                // well.
                OnPropertyChanged(nameof(DistanceToMeasuringPlane));
                OnPropertyChanged(nameof(SpecimenThicknessOrDiameter));
            }
        }

        public decimal DistanceToMeasuringPlane
        {
            // Always half the thickness or diameter: 10 gives 5; setting 4 stores a thickness of
            // 8.
            get => SpecimenThicknessOrDiameter / 2;
            set
            {
                if(decimal.Equals(DistanceToMeasuringPlane, value))
                {
                    return;
                }

                // Stored through SpecimenThicknessOrDiameter so the field holds one value and both
                // properties stay consistent.
                SpecimenThicknessOrDiameter = value * 2;
                OnPropertyChanged(nameof(DistanceToMeasuringPlane));
            }
        }

        private PlaneOffsetTypeDto _planeOffsetType;

        public PlaneOffsetTypeDto PlaneOffsetType
        {
            get => _planeOffsetType;
            set
            {
                if(_planeOffsetType == value)
                {
                    return;
                }

                _planeOffsetType = value;
                OnPropertyChanged(nameof(PlaneOffsetType));
            }
        }

        private string _methodNotes;

        public string MethodNotes
        {
            get => _methodNotes;
            set
            {
                if(string.Equals(_methodNotes, value, StringComparison.Ordinal))
                {
                    return;
                }

                _methodNotes = value;
                OnPropertyChanged(nameof(MethodNotes));
            }
        }

        private string _lengthUnitName;

        public string LengthUnitName
        {
            get => _lengthUnitName;
            // Private setter; it changes only through the calibration update and Cleanup.
            private set
            {
                if(string.Equals(_lengthUnitName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _lengthUnitName = value;
                OnPropertyChanged(nameof(LengthUnitName));
            }
        }
    }
}
