/*
 * Drives a list screen of calibrations where IsIn3dMode decides, for every load, delete, create
 * and update, whether the 2D or the 3D MediatR request is sent and which of the two create
 * commands is enabled. RefreshListAsync rebuilds CalibrationList and restores a selection by name,
 * and deleting or changing a scale factor ends by reloading the whole list or one entry. Creating
 * a calibration reads global settings and existing names, asks for a name in a dialog, then
 * navigates the "MainContent" region to a wizard page. Entry points called from commands or from
 * outside start async work without awaiting it and pass failures to WithLogger with the logger and
 * dialog service.
 */
using JetBrains.Annotations;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Infrastructure;
using MideNia.Calibration.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MaterialDesignThemes.Wpf;
using MediatR;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Privenex.Application.Requests.Common.Dtos;
using System.Collections.ObjectModel;

namespace MideNia.Calibration.ViewModels
{
    /// <summary>
    /// Used as a calibration tab that can list, delete and start creating calibrations for the
    /// current mode.
    /// </summary>
    public class CalibrationsOverviewVm : ICalibrationsOverviewVm, ICalibrationTabVm, INotifyPropertyChanged
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CalibrationsOverviewVm));

        private readonly IDialogService _dialogService;
        private readonly IMediator _mediator;
		private readonly IRegionManager _regionManager;

        public CalibrationsOverviewVm(
            IDialogService dialogService,
            IMediator mediator,
            IRegionManager regionManager
            )
        {
            _dialogService = dialogService;
            _mediator = mediator;
            _regionManager = regionManager;

            // Created once and only changed in place through Clear, Add and the indexer, so bound
            // views keep the same collection instance.
            CalibrationList = new ObservableCollection<FileInfoDto>();

            // The two create commands exclude each other through their can-execute checks on
            // IsIn3dMode, and ObservesProperty re-queries them whenever IsIn3dMode raises
            // PropertyChanged.
            Create2dCalibrationCommand = new DelegateCommand(() => OnCreate2dCalibrationAsync().WithLogger(Log, _dialogService), () => !IsIn3dMode)
                .ObservesProperty(() => IsIn3dMode);

            Create3dCalibrationCommand = new DelegateCommand(() => OnCreate3dCalibrationAsync().WithLogger(Log, _dialogService), () => IsIn3dMode)
                .ObservesProperty(() => IsIn3dMode);

            // The parameter is the row's CalibrationFileInfoDto; a null parameter makes the async
            // method throw, and WithLogger reports it.
            ChangeScaleCompensationFactorCommand = new DelegateCommand<CalibrationFileInfoDto>(info => ChangeScaleCompensationFactorAsync(info).WithLogger(Log, _dialogService));

            GoToMethodCommand = new DelegateCommand<string>(methodName =>
            {
                // The current IsIn3dMode is put into the parameters so the method page opens in
                // the same 2D or 3D mode as this overview.
                var parameters = NavigationPropertyNames.CreateMethodParameters(methodName, null, false, IsIn3dMode, false, false);
                regionManager.RequestNavigate("MainContent", MainContentNames.MethodMainPage, parameters);
            });
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Starts as true, so a new instance lists 3D calibrations and enables only the 3D create
        /// command until the mode is switched.
        /// </summary>
        public bool IsIn3dMode { [NotifyPropertyChangedInvocator] get; set; } = true;

        /// <summary>
        /// Set after each full reload and after a single entry is refreshed; deletion needs it to
        /// be non-null.
        /// </summary>
        public FileInfoDto? SelectedCalibration { [NotifyPropertyChangedInvocator] get; set; }

        public ObservableCollection<FileInfoDto> CalibrationList { get; }

        public ICommand Create2dCalibrationCommand { get; }
        public ICommand Create3dCalibrationCommand { get; }
        public ICommand GoToMethodCommand { get; }

        public DelegateCommand<CalibrationFileInfoDto> ChangeScaleCompensationFactorCommand { get; }

        public void DeleteSelectedItem()
        {
            // The task is not awaited; any exception, including the missing-selection guard, is
            // reported with Strings.DeleteCalibrationFailed.
            DeleteCalibrationAsync().WithLogger(Log, _dialogService, Strings.DeleteCalibrationFailed);
        }

        private async Task DeleteCalibrationAsync()
        {
            if (SelectedCalibration is null)
                throw new InvalidOperationException(@"Calibration must be selected.");

            var question = Strings.DeleteCalibrationQuestion;
            bool showCheckbox = false;

            // check if calibration is used within existing methods, if so, add list of these methods and show checkbox
            var methodsUsingCalibration = await _mediator.Send(new GetMethodNamesReferencingCalibration(SelectedCalibration.Name, IsIn3dMode));
            // Only the count is used here: any method referencing the calibration extends the
            // question text and turns on the checkbox.
            var numberOfMethodsUsingCalibration = methodsUsingCalibration.Count;
            // Example: with two referencing methods the text becomes the delete question, a space
            // and DeleteCalibrationMethodsMsg, and the dialog asks for checkbox confirmation; with
            // zero it stays the plain question.
            if (numberOfMethodsUsingCalibration > 0)
            {
                question += " " + Strings.DeleteCalibrationMethodsMsg;
                showCheckbox = true;
            }

            // The calibration name goes after a blank line so it stands apart from the question.
            question += "\n\n" + SelectedCalibration.Name;

            var questionSettings = new QuestionDialogSettings() { ShowCheckboxConfirmation = showCheckbox };
            // ConfigureAwait(true) keeps the rest of the method on the captured context, which
            // matters because it later changes bound collections and properties.
            var result = await _dialogService.ShowQuestion(Strings.DeleteCalibration, question, questionSettings).ConfigureAwait(true);

            if (result.IsNegative())
                return;

            // The progress dialog is disposed when the block ends, whether or not the delete
            // command throws, and before the refresh opens its own progress dialog.
            using (_dialogService.ShowProgressDialog(Strings.DeletingCalibration, true))
            {
                DeleteCalibrationFileBase command;

                if (!IsIn3dMode)
                    command = new DeleteCalibrationFile2D(SelectedCalibration.Name);
                else
                    command = new DeleteCalibrationFile3D(SelectedCalibration.Name);

                await _mediator.Send(command);
            }

            // Reloads without an id, so the selection falls back to the first remaining
            // calibration, or null if none remain.
            await RefreshListAsync().ConfigureAwait(true);
        }

        public void RefreshList(string? selectedItemId = null)
        {
            RefreshListAsync(selectedItemId).WithLogger(Log, _dialogService, MideNia.Common.Resources.Strings.GetAvailableCalibrationsFailed);
        }

        public async Task RefreshListAsync(string? selectedItemId = null)
        {
            // The list is cleared before the query, so if the query fails the list stays empty.
            CalibrationList.Clear();

            using (_dialogService.ShowProgressDialog(MideNia.Common.Resources.Strings.LoadingCalibrations, true))
            {
                GetAllCalibrationFileInfosBase query;

                if (!IsIn3dMode)
                    query = new GetAllCalibrationFileInfos2D(true, true, true);
                else
                    query = new GetAllCalibrationFileInfos3D(true, true, true);

                var calibInfos = await _mediator.Send(query).ConfigureAwait(true);

                foreach (var calInfo in calibInfos)
                    CalibrationList.Add(calInfo);
            }

            // Example: with entries "A" and "B", passing "B" selects B; passing null or an unknown
            // name selects A; an empty list gives null. SingleOrDefault throws if two entries
            // share the same name.
            SelectedCalibration = CalibrationList.SingleOrDefault(cal => cal.Name == selectedItemId) ?? CalibrationList.FirstOrDefault();
        }

        /// <summary>
        /// Reloads one entry in place after its data changed, keeping its position and selecting
        /// it; if no entry has that name nothing is queried or changed.
        /// </summary>
        private async Task RefreshCalibrationListItemAsync(string calibrationId)
        {
            if (calibrationId is null) 
                throw new ArgumentNullException(nameof(calibrationId));

            var item = CalibrationList.SingleOrDefault(cal => cal.Name == calibrationId);
            if (item is not null)
            {
                int index = CalibrationList.IndexOf(item);
                if (index >= 0)
                {
                    GetCameraCalibrationFileInfoBase query;
                    if (!IsIn3dMode)
                        query = new GetCameraCalibrationFileInfo2D(calibrationId, true, true);
                    else
                        query = new GetCameraCalibrationFileInfo3D(calibrationId, true, true);

                    var calibInfo = await _mediator.Send(query).ConfigureAwait(true);
                    // Assigning through the indexer replaces the item in the observable
                    // collection, so the row updates without reloading the whole list.
                    CalibrationList[index] = calibInfo;
                    SelectedCalibration = calibInfo;
                }
            }
        }

        private async Task OnCreate2dCalibrationAsync()
        {
            // Repeats the command's can-execute rule in case the method is reached while in 3D
            // mode.
            if (IsIn3dMode)
                throw new InvalidOperationException(@"Logic error - calibration overview is in 3D mode.");

            var command = new GetGlobalCalibrationSettings();
            var globalSettings = await _mediator.Send(command).ConfigureAwait(true);

            // GetAllCalibrationNames2D
            var allCalibrationsQuery = new GetAllCalibrationNames2D();
            var namesOtherCalibrations = await _mediator.Send(allCalibrationsQuery).ConfigureAwait(true);

            // The unit is prefilled from the global grid settings; the dialog may change it, and
            // the value read back from the dialog is what goes into the navigation parameters.
            var dialogVm = new CreateNewCalibrationNameDialogViewModel(namesOtherCalibrations)
            { UnitName = globalSettings.DefaultSettings.GridInfo.UnitName };

            var result =  await _dialogService.ShowCustomDialog(dialogVm).ConfigureAwait(true);
            // A negative dialog result cancels creation before any navigation.
            if (result.IsNegative())
				return;

            var regionName = MainContentNames.CreateNewOrModify2dCalibPage;
            // Same call as the 3D path except the third argument, which is false here and true
            // there.
            var parameters = NavigationPropertyNames.CreateCalibrationWizardParameters(dialogVm.CalibrationName, dialogVm.UnitName, false, false, true);
            _regionManager.RequestNavigate("MainContent", regionName, parameters);
		}

		private async Task OnCreate3dCalibrationAsync()
		{
			if (!IsIn3dMode)
				throw new InvalidOperationException(@"Logic error - calibration overview is in 2D mode.");

			// check if global calibration uses grid
	        var globalCalSettings = await _mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);
	        // A 3D calibration can only be started when the global grid is fiducial; otherwise an
	        // info dialog is shown and nothing else happens.
	        if (!globalCalSettings.DefaultSettings.GridInfo.IsGridFiducial)
	        {
		        await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Strings.UnableToCreateOrModify3DCalibration);
		        return;
	        }

			// Stops when the synchronization check returns false, that is when the user declines
			// the camera synchronization question.
			if (await CheckSynchronization().ConfigureAwait(true) is false)
				return;

			// GetGlobalSettings
			var command = new GetGlobalCalibrationSettings();
            var globalSettings = await _mediator.Send(command).ConfigureAwait(true);

            // GetAllCalibrationNames3D
            var allCalibrationsQuery = new GetAllCalibrationNames3D();
            var namesOtherCalibrations = await _mediator.Send(allCalibrationsQuery).ConfigureAwait(true);

            var dialogVm = new CreateNewCalibrationNameDialogViewModel(namesOtherCalibrations)
            { UnitName = globalSettings.DefaultSettings.GridInfo.UnitName };

            var result =  await _dialogService.ShowCustomDialog(dialogVm).ConfigureAwait(true);
            if (result.IsNegative())
				return;

            var regionName = MainContentNames.CreateNewOrModify3dCalibPage;
			var parameters = NavigationPropertyNames.CreateCalibrationWizardParameters(dialogVm.CalibrationName, dialogVm.UnitName, true, false, true);
            _regionManager.RequestNavigate("MainContent", regionName, parameters);
		}

		/// <summary>
		/// Returns true unless the cameras are in MasterSecondary mode with no master camera and
		/// the user answers the question negatively.
		/// </summary>
		private async Task<bool> CheckSynchronization()
		{
			var globalCameraSettings = await _mediator.Send(new GetGlobalCameraSettings()).ConfigureAwait(true);
			if (globalCameraSettings.SynchronizationMode == SynchronizationModeDto.MasterSecondary && globalCameraSettings.MasterCameraId  is null)
			{
				var result = await _dialogService.ShowQuestion(Common.Resources.Strings.CameraSynchronization, Strings.CameraSynchronizationQuestion)
					.ConfigureAwait(true);

				return !result.IsNegative();
			}

			return true;
		}

        private async Task ChangeScaleCompensationFactorAsync(CalibrationFileInfoDto calibrationInfo)
        {
            if (calibrationInfo is null)
                throw new ArgumentNullException(nameof(calibrationInfo));

			var vm = new ChangeScaleCompensationDialogViewModel(calibrationInfo.ScaleCompensationFactor, calibrationInfo.UnitName);
			var dialogResult = await _dialogService.ShowCustomDialog(vm).ConfigureAwait(true);
			// Only an affirmative result applies the change; any other result leaves the
			// calibration untouched.
			if (dialogResult.IsAffirmative())
			{
				// The new factor is read from the dialog view model after it closes, and
				// IsIn3dMode decides which kind of calibration file is updated.
				var command = new ChangeScaleCompensationFactor(calibrationInfo.Name, vm.ScaleCompensationFactor, IsIn3dMode);
				await _mediator.Send(command).ConfigureAwait(true);
				// Only the edited entry is reloaded, and it becomes the selected item.
				await RefreshCalibrationListItemAsync(calibrationInfo.Name).ConfigureAwait(true);
			}
        }

	}
}
