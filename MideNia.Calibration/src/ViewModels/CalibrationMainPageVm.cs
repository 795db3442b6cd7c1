/*
 * Drives the calibration main page, which shows either the calibrations overview (in 2D or 3D
 * mode) or the camera models overview and offers commands that act on the item selected there.
 * SelectedTabVm holds one of the two injected overview view models. The page listens to that view
 * model's PropertyChanged and raises its own selection and mode properties again, which drives the
 * ObservesProperty-based enabling of its commands. OnNavigatedTo reads the license features and
 * optional calibration parameters before the list is refreshed. Commands either navigate the
 * "MainContent" region with wizard or calibration parameters, or send MediatR requests and then
 * refresh a list; async handlers are passed to WithLogger together with the logger and dialog
 * service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Branding;
using Privenex.Infrastructure;
using MideNia.Calibration.Resources;
using MideNia.Common.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Sentinel.Licensing;
using Utils.Common.Extensions;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using Utils.Wpf.Ui.Dialogs.ViewModels.Dtos;
using Feature = Sentinel.Licensing.Feature;
using MaterialDesignThemes.Wpf;
using MediatR;
using Privenex.Application.Requests;

namespace MideNia.Calibration.ViewModels
{
    /// <summary>
    /// Implements INavigationAware so Prism calls OnNavigatedTo each time the page is shown, and
    /// INotifyPropertyChanged for bindings and for the ObservesProperty hooks of its own commands.
    /// </summary>
    public class CalibrationMainPageVm : ICalibrationMainPageVm, INavigationAware, INotifyPropertyChanged
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CalibrationMainPageVm));
        private readonly IDialogService _dialogService;
        private readonly IMediator _mediator;
        private readonly ILicenseManager _licenseManager;
        private readonly IRegionManager _regionManager;
        private readonly ICalibrationsOverviewVm _calibrationsOverviewVm;
        private readonly ICameraModelsOverviewVm _cameraModelsOverviewVm;
        private readonly CameraModelWizardNavigator _wizardNavigator;
        /// <summary>
        /// Starts null and is set only after a file was chosen in ImportCameraModelAsync, so the
        /// next open-file dialog starts in the folder of the last import.
        /// </summary>
        private string _lastImportCameraModelDirectory;
        /// <summary>
        /// Never null: it starts as the calibrations overview and is only replaced through the
        /// SelectedTabVm setter, which moves the event subscription along.
        /// </summary>
        private ICalibrationTabVm _selectedTabVm;
        private bool _isDetailCameraAlignmentSupportedByLicense;
        private bool _is3dSupportedByLicense;

        public CalibrationMainPageVm(
            IRegionManager regionManager, IDialogService dialogService, IMediator mediator,
            ILicenseManager licenseManager,
            ICalibrationsOverviewVm calibrationsOverviewVm,
			ICameraModelsOverviewVm cameraModelsOverviewVm,
            CameraModelWizardNavigator wizardNavigator)
        {
            _dialogService = dialogService;
            _mediator = mediator;
            _licenseManager = licenseManager;
            _regionManager = regionManager;
            _calibrationsOverviewVm = calibrationsOverviewVm;
            _cameraModelsOverviewVm = cameraModelsOverviewVm;
            _wizardNavigator = wizardNavigator;

            // The subscription made here is the one the setter removes on the first tab switch, so
            // both steps are needed to keep exactly one handler attached.
            _selectedTabVm = calibrationsOverviewVm;
            _selectedTabVm.PropertyChanged += SelectedOverviewVmOnPropertyChanged;

            // Both toggle commands target the same calibrations overview instance and differ only
            // in the 3D flag they pass.
            ToggleFull2dCalibrationsOverviewCommand = new DelegateCommand(() => OnToggleCalibrationsOverview(false));
            ToggleFull3dCalibrationsOverviewCommand = new DelegateCommand(() => OnToggleCalibrationsOverview(true));
            ToggleCameraModelsOverviewCommand = new DelegateCommand(OnToggleCameraModelsOverview);
            // SelectedCalibration is computed, so CanExecute is re-evaluated only when this class
            // raises its change notification, from the SelectedTabVm setter or from
            // SelectedOverviewVmOnPropertyChanged.
            Modify2dCalibrationCommand = new DelegateCommand(OnModify2dCalibration, () => SelectedCalibration?.CanBeLoaded == true)
                .ObservesProperty(() => SelectedCalibration);
            Modify3dCalibrationCommand = new DelegateCommand(() => OnModify3dCalibration().WithLogger(Log, _dialogService),
                    () => SelectedCalibration?.CanBeLoaded == true)
                    .ObservesProperty(() => SelectedCalibration);
            // At most one of the two selections can be non-null, because each getter returns null
            // unless the matching overview type is the current tab.
            DeleteCommand = new DelegateCommand(OnDelete, () => SelectedCalibration != null || SelectedCameraModel != null)
                .ObservesProperty(() => SelectedCalibration).ObservesProperty(() => SelectedCameraModel);

            CheckCalibrationBarCommand = new DelegateCommand(OnCheckCalibrationBar, () => SelectedCalibration?.CanBeLoaded == true)
                .ObservesProperty(() => SelectedCalibration);
            DetectCylinderCommand = new DelegateCommand(OnDetectCylinder, () => SelectedCalibration?.CanBeLoaded == true)
                .ObservesProperty(() => SelectedCalibration);
            PerformDetailCameraAlignmentCommand = new DelegateCommand(OnPerformDetailCameraAlignment, () => SelectedCalibration?.CanBeLoaded == true)
                .ObservesProperty(() => SelectedCalibration);
            // Unlike the other wrapped handlers, merge passes its own failure message to
            // WithLogger.
            MergeCalibrationsCommand = new DelegateCommand(() => OnMergeCalibrationsAsync().WithLogger(Log, _dialogService, MideNia.Calibration.Resources.Strings.MergeCalibrationsFailed),
                    () => SelectedCalibration?.CanBeLoaded == true)
                    .ObservesProperty(() => SelectedCalibration);

            // Import is enabled whenever the camera model tab is shown, because the import itself
            // does not use the selection.
            ImportCameraModelCommand = new DelegateCommand(() => ImportCameraModelAsync().WithLogger(Log, dialogService), () => IsInCameraModelMode)
                .ObservesProperty(() => IsInCameraModelMode);
            ModifyCameraModelCommand = new DelegateCommand(ModifyCameraModel, () => SelectedCameraModel?.CanBeLoaded == true)
                .ObservesProperty(() => SelectedCameraModel);
            ModifyCameraModelFromImageFilesCommand = new DelegateCommand(ModifyCameraModelFromImageFiles, () => SelectedCameraModel?.CanBeLoaded == true)
                .ObservesProperty(() => SelectedCameraModel);
            ModifyCameraModelFromParametersCommand = new DelegateCommand(ModifyCameraModelFromParameters, () => SelectedCameraModel?.CanBeLoaded == true)
                .ObservesProperty(() => SelectedCameraModel);
            // Rename only needs a selection, whereas the modify commands also require CanBeLoaded,
            // so a camera model that cannot be loaded can still be renamed.
            RenameCameraModelCommand = new DelegateCommand(() => RenameCameraModelAsync().WithLogger(Log, dialogService), () => SelectedCameraModel != null)
                .ObservesProperty(() => SelectedCameraModel);
        }

        public ICalibrationTabVm SelectedTabVm
        {
            get => _selectedTabVm;
            private set
            {
                // Returning on the same instance avoids subscribing the handler a second time and
                // raising needless notifications.
                if (Equals(_selectedTabVm, value))
                {
                    return;
                }
                // Detaching the old tab first stops selection changes of a hidden overview from
                // raising this page's properties.
                _selectedTabVm.PropertyChanged -= SelectedOverviewVmOnPropertyChanged;
                _selectedTabVm = value;
                // Every property that depends on the tab type is raised, because all of them
                // change meaning when the tab swaps even if neither overview's selection changed.
                OnPropertyChanged(nameof(SelectedCalibration));
                OnPropertyChanged(nameof(IsDetailCameraAlignmentAvailable));
                OnPropertyChanged(nameof(SelectedCameraModel));
                OnPropertyChanged(nameof(IsIn2dCalibrationMode));
                OnPropertyChanged(nameof(IsIn3dCalibrationMode));
                OnPropertyChanged(nameof(IsInCameraModelMode));
                OnPropertyChanged(nameof(SelectedTabVm));
                _selectedTabVm.PropertyChanged += SelectedOverviewVmOnPropertyChanged;
            }
        }

        /// <summary>
        /// Returns null while the camera models tab is shown or when the calibrations overview has
        /// no selection; SelectedCameraModel behaves the same way the other way round.
        /// </summary>
        public FileInfoDto SelectedCalibration => (SelectedTabVm as ICalibrationsOverviewVm)?.SelectedCalibration;
        public FileInfoDto SelectedCameraModel => (SelectedTabVm as ICameraModelsOverviewVm)?.SelectedCameraModel;
        /// <summary>
        /// In camera model mode both calibration mode properties are false.
        /// </summary>
        public bool IsIn2dCalibrationMode => SelectedTabVm is ICalibrationsOverviewVm overviewVm && !overviewVm.IsIn3dMode;
        public bool IsIn3dCalibrationMode => SelectedTabVm is ICalibrationsOverviewVm overviewVm && overviewVm.IsIn3dMode;
        public bool IsInCameraModelMode => SelectedTabVm is ICameraModelsOverviewVm;

        public ICommand ToggleFull2dCalibrationsOverviewCommand { get; }
        public ICommand ToggleFull3dCalibrationsOverviewCommand { get; }
        public ICommand ToggleCameraModelsOverviewCommand { get; }
        public ICommand Modify2dCalibrationCommand { get; }
        public ICommand Modify3dCalibrationCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand CheckCalibrationBarCommand { get; }
        public ICommand DetectCylinderCommand { get; }

        /// <summary>
        /// Private and set only in OnNavigatedTo; a change also raises
        /// IsDetailCameraAlignmentAvailable, which depends on it.
        /// </summary>
        private bool IsDetailCameraAlignmentSupportedByLicense
        {
            get => _isDetailCameraAlignmentSupportedByLicense;
            set
            {
                if (_isDetailCameraAlignmentSupportedByLicense == value)
                {
                    return;
                }
                _isDetailCameraAlignmentSupportedByLicense = value;
                OnPropertyChanged(nameof(IsDetailCameraAlignmentAvailable));
                OnPropertyChanged(nameof(IsDetailCameraAlignmentSupportedByLicense));
            }
        }

        public bool IsDetailCameraAlignmentAvailable
        {
            get
            {
                // Example: with the license feature and 2D mode, a selected CalibrationFileInfoDto
                // with 2 cameras gives true, one with 1 camera gives false, and a selection of any
                // other FileInfoDto type or null gives false.
                if (IsDetailCameraAlignmentSupportedByLicense && !IsIn3dCalibrationMode)
                {
                    return SelectedCalibration is CalibrationFileInfoDto { Cameras.Count: > 1 };
                }

                return false;
            }
        }

        public ICommand PerformDetailCameraAlignmentCommand { get; }
        public ICommand MergeCalibrationsCommand { get; }
        public ICommand ImportCameraModelCommand { get; }
        public ICommand ModifyCameraModelCommand { get; }
        public ICommand ModifyCameraModelFromImageFilesCommand { get; }
        public ICommand ModifyCameraModelFromParametersCommand { get; }
        public ICommand RenameCameraModelCommand { get; }

        /// <summary>
        /// Unlike the detail alignment flag this one has a public setter; OnNavigatedTo overwrites
        /// it from the license manager on every visit.
        /// </summary>
        public bool Is3dSupportedByLicense
        {
            get => _is3dSupportedByLicense;
            set
            {
                if (_is3dSupportedByLicense == value)
                {
                    return;
                }
                _is3dSupportedByLicense = value;
                OnPropertyChanged(nameof(Is3dSupportedByLicense));
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // License flags are read again on every navigation to the page, so a license change is
            // picked up the next time the page is shown.
            IsDetailCameraAlignmentSupportedByLicense = _licenseManager.IsFeatureAvailable(Feature.DetailCameraAlignment3DModule);
            Is3dSupportedByLicense = _licenseManager.IsFeatureAvailable(Feature.Modality3D);

            var calibParameters = NavigationPropertyNames.GetCalibrationParameters(navigationContext);
            // Parameters passed with the navigation switch to the calibrations overview in the
            // requested mode and select the given calibration id; the early return skips the 3D
            // license clamp below.
            if (calibParameters != null)
            {
                OnToggleCalibrationsOverview(calibParameters.Is3D, calibParameters.CalibrationId);
                return;
            }
            // Can only turn 3D mode off: if the overview was left in 3D and the 3D license is
            // missing now, it falls back to 2D, and it never turns 2D into 3D.
            _calibrationsOverviewVm.IsIn3dMode = _calibrationsOverviewVm.IsIn3dMode && Is3dSupportedByLicense;

            // The mode properties are raised by hand because IsIn3dMode may have changed without a
            // tab switch, and changes of that flag are not forwarded by
            // SelectedOverviewVmOnPropertyChanged.
            SelectedTabVm.RefreshList();
            OnPropertyChanged(nameof(IsIn2dCalibrationMode));
            OnPropertyChanged(nameof(IsIn3dCalibrationMode));
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation to the page instead
        /// of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// The mode is set before the tab switch so the notifications raised by the setter already
        /// see the new mode.
        /// </summary>
        private void OnToggleCalibrationsOverview(bool isIn3dMode, string calibrationId = null)
        {
            _calibrationsOverviewVm.IsIn3dMode = isIn3dMode;
            // When the calibrations tab is already shown the setter would return early, so the
            // mode properties must be raised here instead.
            if (SelectedTabVm == _calibrationsOverviewVm)
            {
                OnPropertyChanged(nameof(IsIn2dCalibrationMode));
                OnPropertyChanged(nameof(IsIn3dCalibrationMode));
            }
            else
            {
                SelectedTabVm = _calibrationsOverviewVm;
            }

            // A null calibrationId is passed on from the toggle commands; only OnNavigatedTo
            // supplies an id.
            SelectedTabVm.RefreshList(calibrationId);
        }

        private void OnToggleCameraModelsOverview()
        {
            // If the camera models tab is already selected the setter does nothing, but the list
            // is still refreshed.
            SelectedTabVm = _cameraModelsOverviewVm;
            SelectedTabVm.RefreshList();
        }

        private void OnModify2dCalibration()
        {
            // CanExecute only checks CanBeLoaded, so these guards also reject a wrong mode or a
            // selection that is not a CalibrationFileInfoDto.
            if (IsIn3dCalibrationMode)
            {
                throw new InvalidOperationException("Calibration overview is in in 3D mode.");
            }
            if (SelectedCalibration == null)
            {
                throw new InvalidOperationException("No calibration for modification selected.");
            }
            if (!SelectedCalibration.CanBeLoaded)
            {
                throw new InvalidOperationException("Selected calibration " + SelectedCalibration.Name + " cannot be modified because it cannot be loaded.");
            }
            if (SelectedCalibration is not CalibrationFileInfoDto calibrationFileInfo)
            {
                throw new InvalidOperationException("CalibrationFileInfoDto expected.");
            }

            string pageName = MainContentNames.CreateNewOrModify2dCalibPage;
            // The third argument is the only one that differs from the 3D call: false here, true
            // there.
            NavigationParameters navigationParameters = NavigationPropertyNames.CreateCalibrationWizardParameters(
                SelectedCalibration.Name,
                calibrationFileInfo.UnitName,
                false,
                true,
                true);

            _regionManager.RequestNavigate("MainContent", pageName, navigationParameters);
        }

        private async Task OnModify3dCalibration()
        {
            if (IsIn2dCalibrationMode)
            {
                throw new InvalidOperationException("Calibration overview is in in 2D mode.");
            }
            if (SelectedCalibration == null)
            {
                throw new InvalidOperationException("No calibration for modification selected.");
            }
            if (!SelectedCalibration.CanBeLoaded)
            {
                throw new InvalidOperationException("Selected calibration " + SelectedCalibration.Name + " cannot be modified because it cannot be loaded.");
            }
            FileInfoDto fileInfo = SelectedCalibration;
            if (fileInfo is not CalibrationFileInfoDto calibrationFileInfo)
            {
                throw new InvalidOperationException("CalibrationFileInfoDto expected.");
            }
            // 3D creation or modification is refused when the default grid settings are not
            // fiducial; the user gets an info dialog and no navigation happens.
            GlobalCalibrationSettingsDto globalCalibrationSettings = await _mediator.Send(new GetGlobalCalibrationSettings());
            if (!globalCalibrationSettings.DefaultSettings.GridInfo.IsGridFiducial)
            {
                await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, MideNia.Calibration.Resources.Strings.UnableToCreateOrModify3DCalibration);
                return;
            }

            string pageName = MainContentNames.CreateNewOrModify3dCalibPage;
            NavigationParameters navigationParameters = NavigationPropertyNames.CreateCalibrationWizardParameters(
                SelectedCalibration.Name,
                calibrationFileInfo.UnitName,
                true,
                true,
                true);

            _regionManager.RequestNavigate("MainContent", pageName, navigationParameters);
        }

        private void OnDelete()
        {
            // Deletion is delegated to whichever overview is the current tab, so the same command
            // serves calibrations and camera models.
            SelectedTabVm.DeleteSelectedItem();
        }

        private void OnCheckCalibrationBar()
        {
            if (SelectedCalibration == null)
            {
                throw new InvalidOperationException("Calibration must be selected.");
            }

            string pageName = MainContentNames.CalibrationBarCheckPage;
            // Cylinder detection passes true as the second argument, while the bar check here and
            // detail camera alignment pass false; all three open a page in the "MainContent"
            // region.
            NavigationParameters navigationParameters = NavigationPropertyNames.CreateCalibrationParameters(SelectedCalibration.Name, false);

            _regionManager.RequestNavigate("MainContent", pageName, navigationParameters);
        }

        private void OnDetectCylinder()
        {
            if (SelectedCalibration == null)
            {
                throw new InvalidOperationException("Calibration must be selected.");
            }

            string pageName = MainContentNames.CylinderDetectionPage;
            NavigationParameters navigationParameters = NavigationPropertyNames.CreateCalibrationParameters(SelectedCalibration.Name, true);

            _regionManager.RequestNavigate("MainContent", pageName, navigationParameters);
        }

        private void OnPerformDetailCameraAlignment()
        {
            if (SelectedCalibration == null)
            {
                throw new InvalidOperationException("Calibration must be selected.");
            }

            string pageName = MainContentNames.DetailCameraAlignmentPage;
            NavigationParameters navigationParameters = NavigationPropertyNames.CreateCalibrationParameters(SelectedCalibration.Name, false);

            _regionManager.RequestNavigate("MainContent", pageName, navigationParameters);
        }

        private async Task OnMergeCalibrationsAsync()
        {
            if (SelectedCalibration is not CalibrationFileInfoDto calibration)
            {
                throw new InvalidOperationException("A calibration must be selected.");
            }

            // A calibration with issues is never offered for merging; the user is warned and the
            // method returns without a dialog.
            if (calibration.HasIssues)
            {
                await _dialogService.ShowInfo(Common.Resources.Strings.Warning, Calibration.Resources.Strings.CalibrationCannotBeMerged);
                return;
            }

            // The candidates exclude the selected calibration, entries that cannot be loaded and
            // entries with issues; because of the short-circuit the cast runs only on loadable
            // entries with a different name, and the set drops duplicate names.
            HashSet<string> allCalibrationNamesButNotSelected = _calibrationsOverviewVm.CalibrationList
                .Where(c => c.CanBeLoaded && c.Name != SelectedCalibration.Name && !((CalibrationFileInfoDto)c).HasIssues)
                .Select(c => c.Name)
                .ToHashSet();

            var vm = new MergeCalibrationsDialogViewModel(SelectedCalibration.Name, allCalibrationNamesButNotSelected);
            DialogResult dialogResult = await _dialogService.ShowCustomDialog(vm, new DialogSettings { OkButtonText = MideNia.Calibration.Resources.Strings.Merge });
            // Cancelling the dialog ends the merge without sending a request.
            if (dialogResult.IsNegative())
            {
                return;
            }

            if (string.IsNullOrEmpty(vm.SecondCalibrationId) || string.IsNullOrEmpty(vm.MergedCalibrationId))
            {
                // This runs only after an affirmative result, so empty names there are treated as
                // an error of the dialog rather than of the user.
                throw new InvalidOperationException("Logic Error - second calibration name and merged calibration name must be specified.");
            }

            var request = new MergeCalibrations(SelectedCalibration.Name, vm.SecondCalibrationId, vm.MergedCalibrationId);
            await _mediator.Send(request);
            // The current tab is refreshed without an id after the merge request completes, so the
            // merged calibration appears in the list.
            await SelectedTabVm.RefreshListAsync();
        }

        private async Task ImportCameraModelAsync()
        {
            string extension = await _mediator.Send(new GetSupportedCameraModelFileExtension());
            // For example, if the handler returns "abc" the filter becomes the localized camera
            // model label followed by "|*.abc".
            string filter = Common.Resources.Strings.CameraModel + "|*." + extension;
            FileDialogResult dialogResult = _dialogService.OpenFile(_lastImportCameraModelDirectory, filter);
            // Cancel or a blank path returns before the remembered directory is touched.
            if (dialogResult.Canceled || string.IsNullOrWhiteSpace(dialogResult.FileFullName))
            {
                return;
            }

            // If the dialog gives no FileInfo, the remembered directory becomes null and the next
            // dialog starts without an initial folder.
            _lastImportCameraModelDirectory = dialogResult.FileInfo?.DirectoryName;

            var importCameraModel = new ImportCameraModel(dialogResult.FileFullName);
            ImportCameraModelResultDto result = await _mediator.Send(importCameraModel);
            // On success the injected camera models overview is refreshed directly rather than
            // through SelectedTabVm; any other result is logged and its description is shown.
            if (result == ImportCameraModelResultDto.Ok)
            {
                await _cameraModelsOverviewVm.RefreshListAsync();
            }
            else
            {
                Log.Warn($"Failed to import camera model with reason: {result}");
                await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, result.GetDescription());
            }
        }

        private void ModifyCameraModel()
        {
            if (SelectedCameraModel is not CameraModelFileInfoDto cameraModelFileInfo)
            {
                throw new InvalidOperationException("A camera model must be selected!");
            }

            // The navigation task is not awaited; WithLogger receives it together with the logger
            // and dialog service, and the method returns at once.
            _wizardNavigator.NavigateToWizardAsync(cameraModelFileInfo.CameraId, cameraModelFileInfo.Name).WithLogger(Log, _dialogService);
        }

        private void ModifyCameraModelFromImageFiles()
        {
            if (SelectedCameraModel is not CameraModelFileInfoDto cameraModel)
            {
                throw new InvalidOperationException("A camera model must be selected!");
            }

            // Uses only the camera model name, whereas ModifyCameraModel also passes the camera
            // id.
            _wizardNavigator.NavigateToFromImageFilesWizardAsync(cameraModel.Name).WithLogger(Log, _dialogService);
        }

        private void ModifyCameraModelFromParameters()
        {
            if (SelectedCameraModel is not CameraModelFileInfoDto cameraModelFileInfo)
            {
                throw new InvalidOperationException("A camera model must be selected!");
            }

            _wizardNavigator.NavigateToFromParametersWizardAsync(cameraModelFileInfo.Name).WithLogger(Log, _dialogService);
        }

        private async Task RenameCameraModelAsync()
        {
            if (SelectedCameraModel == null)
            {
                throw new InvalidOperationException("A camera model must be selected!");
            }

            var loadCameraModelRequest = new GetAllCameraModelFileInfos();
            // The names of all camera models are loaded and handed to the dialog along with the
            // current name.
            var allCameraModels = (await _mediator.Send(loadCameraModelRequest)).Select(r => r.Name).ToList();

            var vm = new RenameCameraModelDialogVm(SelectedCameraModel.Name, allCameraModels);
            DialogResult dialogResult = await _dialogService.ShowCustomDialog(vm);
            // Nothing is sent when the dialog is not affirmative or the name is unchanged.
            if (!dialogResult.IsAffirmative() || SelectedCameraModel.Name == vm.CameraModelName)
            {
                return;
            }

            var request = new RenameCameraModel(SelectedCameraModel.Name, vm.CameraModelName);
            await _mediator.Send(request);

            // set new name of CameraModel. Note: Must be called before RefreshListAsync
            SelectedCameraModel.Name = vm.CameraModelName;
            await SelectedTabVm.RefreshListAsync(vm.CameraModelName);
        }

        /// <summary>
        /// Only selection changes of the current tab are forwarded; any other property name,
        /// including IsIn3dMode, is ignored here.
        /// </summary>
        private void SelectedOverviewVmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ICalibrationsOverviewVm.SelectedCalibration):
                    OnPropertyChanged(nameof(SelectedCalibration));
                    // Raised together with SelectedCalibration because the camera count it checks
                    // comes from the selected calibration.
                    OnPropertyChanged(nameof(IsDetailCameraAlignmentAvailable));
                    break;
                case nameof(ICameraModelsOverviewVm.SelectedCameraModel):
                    OnPropertyChanged(nameof(SelectedCameraModel));
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every call in this class passes an explicit nameof, so the CallerMemberName default is
        /// not relied on.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
