/*
 * A WPF wizard page view model that builds a 3D offline method from two image folders, one per
 * camera. On navigation in, it blocks API commands and loads the existing method names and the
 * default calibration settings. The OK command then runs these steps in order: validate the
 * inputs, detect calibration grids while a progress dialog shows, compute one stereo calibration,
 * apply the default coordinate system, and ask the user to confirm the detection statistics. After
 * that it creates the offline method and navigates to the add-record page. The navigation-in
 * loading must finish before OK can succeed, and leaving the page clears the per-visit state and
 * allows API commands again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Navigation;
using MideNia.Common.Services;
using MideNia.PostProcess.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MediatR;
using PropertyChanged;
using Utils.Wpf.Ui.Dialogs;
using Prism.Commands;
using Prism.Regions;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using CalibrationStrings = MideNia.Calibration.Resources.Strings;
using WpfUtilsStrings = Privenex.WpfUtils.Resources.Strings;

namespace MideNia.PostProcess.ViewModels
{
    [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
    public class OfflineMethod3dWizardPageVmLegacy : IOfflineMethod3dWizardPageVmLegacy, INavigationAware, INotifyPropertyChanged
    {
        /// <summary>
        /// Fixed detection options passed to every grid detection call, together with
        /// SaveInvalidImages and AcceptFastMovement.
        /// </summary>
        private const double DefaultMaxReprojectionErrorPx = 5;
        private const bool SaveInvalidImages = false;
        private const bool AcceptFastMovement = true;

        private static readonly ILogger Log = LogManager.GetLogger(typeof(AddRecordPageVm));

        private readonly IGridImagesProviderFactory _gridImagesProviderFactory;
        private readonly IDialogService _dialogService;
        private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;
        private readonly IMediator _mediator;
        private readonly IRegionManager _regionManager;

        /// <summary>
        /// Set in OnNavigatedTo and used by CancelCommand; the null-conditional makes Cancel do
        /// nothing until the page has been navigated to.
        /// </summary>
        private IRegionNavigationJournal _journal;
        /// <summary>
        /// Starts empty, so the duplicate-name check still runs if loading the names fails.
        /// </summary>
        private IReadOnlyList<string> _existingMethodNames = Array.Empty<string>();
        /// <summary>
        /// Stays null if loading fails in OnNavigatedTo; GetCalibrationSettings then throws when OK
        /// is pressed.
        /// </summary>
        private CalibrationSettingsDto _defaultCalibrationSettings;

        public OfflineMethod3dWizardPageVmLegacy(IGridImagesProviderFactory gridImagesProviderFactory, IApiCommandAvailabilityService apiCommandAvailabilityService, IDialogService dialogService, IMediator mediator, IRegionManager regionManager)
        {
            _gridImagesProviderFactory = gridImagesProviderFactory;
            _dialogService = dialogService;
            _apiCommandAvailabilityService = apiCommandAvailabilityService;
            _mediator = mediator;
            _regionManager = regionManager;

            // ConfirmPageAsync is started from a synchronous command, so WithLogger, given the
            // logger and dialog service, handles anything it throws, including the "Logic error"
            // exceptions.
            OkCommand = new DelegateCommand(() => ConfirmPageAsync().WithLogger(Log, dialogService));
            CancelCommand = new DelegateCommand(() => _journal?.GoBack());
        }

        /// <summary>
        /// Derived only from ErrorMessage, so assigning ErrorMessage in ConfirmPageAsync or
        /// clearing it in OnNavigatedFrom is what changes this value.
        /// </summary>
        public bool HasErrors => !string.IsNullOrWhiteSpace(ErrorMessage);

        public string ErrorMessage { get; private set; }

        public ImageFolderSelectionControlViewModel PrimaryCameraInfo { get; private set; }

        public ImageFolderSelectionControlViewModel SecondaryCameraInfo { get; private set; }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public string MethodName { get; set; }

        /// <summary>
        /// Prefilled from the default grid info in OnNavigatedTo and written back into the
        /// calibration settings by GetCalibrationSettings.
        /// </summary>
        public string LengthUnit { get; set; }

        public double UnitDistance { get; set; }

        /// <summary>
        /// async void because it implements the navigation callback; the global navigation lock is
        /// held until the names and settings have loaded.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            using (await navigationContext.GetGlobalNavigationLock().LockAsync().ConfigureAwait(true))
            {
                // Paired with AllowApiCommands in OnNavigatedFrom, so API commands stay blocked
                // for as long as this page is shown.
                _apiCommandAvailabilityService.BlockApiCommands();
                _journal = navigationContext.NavigationService.Journal;
                // Each visit gets new camera view models, which OnNavigatedFrom sets back to null.
                PrimaryCameraInfo = new ImageFolderSelectionControlViewModel(_mediator, _dialogService);
                SecondaryCameraInfo = new ImageFolderSelectionControlViewModel(_mediator, _dialogService);

                try
                {
                    _existingMethodNames = await _mediator.Send(new GetAllExistingMethodNames(true), CancellationToken.None).ConfigureAwait(true);

                    var allCalibrationSettings = await _mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);
                    // Only DefaultSettings is kept; any fields assigned before a failing step keep
                    // their values.
                    _defaultCalibrationSettings = allCalibrationSettings.DefaultSettings;
                    var gridInfo = _defaultCalibrationSettings.GridInfo;
                    LengthUnit = gridInfo.UnitName;
                    UnitDistance = gridInfo.UnitDistance;
                }
                catch (Exception ex)
                {
                    // On failure the error is shown and the page stays open with whatever state
                    // was loaded so far.
                    await Log.DialogTaskExceptionAsync(ex, _dialogService).ConfigureAwait(true);
                }
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// LengthUnit and UnitDistance are not reset here; OnNavigatedTo overwrites them on the
        /// next successful load.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            PrimaryCameraInfo = null;
            SecondaryCameraInfo = null;
            ErrorMessage = null;
            MethodName = null;
            _apiCommandAvailabilityService.AllowApiCommands();
        }

        /// <summary>
        /// Each step that returns null or false stops the flow without navigating, so the page
        /// stays open for another try.
        /// </summary>
        private async Task ConfirmPageAsync()
        {
            ErrorMessage = GetValidationErrors();
            if (HasErrors)
                return;

            // GetValidationErrors already rejects a blank name and missing images, so these checks
            // only guard that order of steps.
            if (((MethodName)) == null)
                throw new InvalidOperationException("Logic error - method name must be specified.");
            if (PrimaryCameraInfo == null || SecondaryCameraInfo == null)
                throw new InvalidOperationException("Logic error - valid image source must be specified.");

            var calibration = await Calibrate().ConfigureAwait(true);
            if (calibration == null)
                return;

            var result = await CreateEmptyOfflineMethod(calibration, PrimaryCameraInfo.ImageResolution, SecondaryCameraInfo.ImageResolution);
            if (result)
            {
                // Passes the new method name to the add-record page, with the flag values as
                // written.
                var navigationParams = NavigationPropertyNames.CreateMethodParameters(MethodName, null, false, true, false, false);
                _regionManager.RequestNavigate("MainContent", MainContentNames.AddRecordPage, navigationParams);
            }
        }
        
        /// <summary>
        /// Returns null when detection is cancelled, when too few grids are detected, when
        /// computation or the coordinate system fails, or when the user declines the statistics
        /// dialog. Each failure case shows its own message; a cancel or a decline shows none.
        /// </summary>
        private async Task<IComputedCalibration> Calibrate()
        {
            if (PrimaryCameraInfo?.ImageFolder == null || SecondaryCameraInfo?.ImageFolder == null || PrimaryCameraInfo?.ImageMaskDto == null || SecondaryCameraInfo?.ImageMaskDto == null)
                throw new InvalidOperationException("Logic error - valid image source must be specified.");

            // Both arrays list the primary camera first and the secondary second, matching the
            // order of the stereo camera info.
            var cameraImageFolderPaths = new [] {PrimaryCameraInfo.ImageFolder, SecondaryCameraInfo.ImageFolder};
            var cameraImageMaskDtos = new [] {PrimaryCameraInfo.ImageMaskDto, SecondaryCameraInfo.ImageMaskDto};

            var primaryCameraInfo = CameraInfoDto.CreateFolderCameraInfo(PrimaryCameraInfo.ImageFolder, PrimaryCameraInfo.ImageResolution);
            var secondaryCameraInfo = CameraInfoDto.CreateFolderCameraInfo(SecondaryCameraInfo.ImageFolder, SecondaryCameraInfo.ImageResolution);

            var stereoCameraInfo = new StereoCameraInfoDto(primaryCameraInfo, secondaryCameraInfo);
            var calibrationSettings = GetCalibrationSettings();

            // DetectCalibrationImages gets this same provider instance and loops while its HasNext
            // is true, calling only the calibration service built from it.
            var imagesProvider = _gridImagesProviderFactory.Create(cameraImageFolderPaths, cameraImageMaskDtos);
            var createCalibration = new CreateStandardGridCalibrationService3DLegacy(imagesProvider, stereoCameraInfo, calibrationSettings);
            
            var calibrationService = await _mediator.Send(createCalibration).ConfigureAwait(true);

            // The token source lets the user cancel from the progress dialog and is disposed when
            // Calibrate returns.
            using var cts = new CancellationTokenSource();

            var detectionStats = await DetectCalibrationImages(imagesProvider, calibrationService, cts).ConfigureAwait(true);
            // Cancellation is checked after the loop ends, so grids detected before the cancel are
            // discarded.
            if (cts.IsCancellationRequested)
                return null;
            
            if (calibrationService.HasEnoughDetectedGrids == false)
            {
                await _dialogService.ShowInfo(WpfUtilsStrings.Error, Resources.Strings.NotEnoughGridsDetected).ConfigureAwait(true);
                return null;
            }

            var calibration = await ComputeCalibrationsAsync(calibrationService).ConfigureAwait(true);
            if (calibration == null)
            {
                await _dialogService.ShowInfo(WpfUtilsStrings.Error, CalibrationStrings.ComputationFailed).ConfigureAwait(true);
                return calibration;
            }

            var useDefaultCoordinateSystemSucceeded = await ApplyDefaultCoordinateSystem(calibration);
            // Returns null when the coordinate system could not be applied, so no method is
            // created and the page stays open; the user has already seen
            // the error.
            if (useDefaultCoordinateSystemSucceeded == false)
                return null;

            // The user sees the detection statistics, and the calibration is kept only if they
            // confirm with Proceed.
            var dialogVm = new OfflineCalib3dStatisticsDialogVmLegacy(detectionStats);
            var dialogSettings = new DialogSettings { OkButtonText = Strings.Proceed };
            var result = await _dialogService.ShowCustomDialog(dialogVm, dialogSettings).ConfigureAwait(true);
            return result.IsAffirmative() ? calibration : null;
        }

        /// <summary>
        /// Returns true only when the create command completes without throwing. On an exception it
        /// logs it, shows an error and returns false. MethodName serves as both the calibration
        /// name and the method name.
        /// </summary>
        private async Task<bool> CreateEmptyOfflineMethod(IComputedCalibration calibration, GalriNor.Types.Geometry.Size2I primaryImageResolution, GalriNor.Types.Geometry.Size2I secondaryImageResolution)
        {
            var success = false;

            var methodConfig = new Method3dConfigDto
            {
                CalibrationName = MethodName,
                MethodName = MethodName,
            };

            // Holds one area of interest per camera, each built from that camera's resolution,
            // with the primary camera first.
            var imageSetup = new ImageSetupDto
            {
                AoIs = new[]
                {
                    new GalriNor.Types.Geometry.Rectangle2I(primaryImageResolution),
                    new GalriNor.Types.Geometry.Rectangle2I(secondaryImageResolution),
                }
            };
            
            try
            {
                var createOfflineMethod = new CreateOfflineMethodCommand(methodConfig, imageSetup, new List<IComputedCalibration>{ calibration});
                await _mediator.Send(createOfflineMethod).ConfigureAwait(true);
                success = true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to create 3D Offline Method.", ex);
                await _dialogService.ShowInfo(WpfUtilsStrings.Error, Resources.Strings.CreateOfflineMethodFailed).ConfigureAwait(true);
                return success;
            }

            return success;
        }

        /// <summary>
        /// Shows the error dialog itself, so callers only need to stop when it returns false.
        /// </summary>
        private async Task<bool> ApplyDefaultCoordinateSystem(IComputedCalibration calibration)
        {
            var useCoordSystem = new TrySetDefaultCoordinateSystemLegacy(calibration);
            var success = await _mediator.Send(useCoordSystem).ConfigureAwait(true);
            if (success == false)
            {
                await _dialogService.ShowInfo(WpfUtilsStrings.Error, CalibrationStrings.FailedToUseDefaultCoordSystem).ConfigureAwait(true);
            }
            return success;
        }
        
        
        /// <summary>
        /// Runs the computation on the thread pool. An exception is logged and swallowed, which
        /// leaves the list null, so the method returns null. When exactly one calibration comes
        /// back, that calibration is returned.
        /// </summary>
        private static async Task<IComputedCalibration> ComputeCalibrationsAsync(IGridCalibrationService3DLegacy calibrationService)
        {
            IReadOnlyList<IComputedCalibration> calibrations = null;
            try
            {
                await Task.Run(() => calibrations = calibrationService.ComputeAndGetCalibrations());
            }
            catch (Exception ex)
            {
                Log.Error("Failed to compute calibration.", ex);
            }

            // A null list compares false here, so a failed computation falls through to return
            // null.
            if (calibrations?.Count > 1)
                throw new InvalidOperationException("Logic error - Only one offline stereo calibration is support.");

            return calibrations?[0];
        }
        
        /// <summary>
        /// Counts come from the primary camera's mask. Validation has already made sure the
        /// secondary camera's count is the same.
        /// </summary>
        private async Task<GridDetectionStats> DetectCalibrationImages(IGridImagesProvider imagesProvider, IGridCalibrationService3DLegacy calibrationService, CancellationTokenSource cts)
        {
            if (PrimaryCameraInfo?.ImageMaskDto == null)
                throw new InvalidOperationException("Logic error - ImageMaskDto must be specified.");

            using var progressDialog = _dialogService.ShowProgressDialog(Strings.DetectionInProgress, false, cts);
            
            // The bar advances once per detection call, whether the result is valid or not.
            progressDialog.Max = PrimaryCameraInfo.ImageMaskDto.NumberOfOccurrences;
            progressDialog.Value = 0;

            var maxReprojectionErrors = new List<double>();
            while (imagesProvider.HasNext)
            {
                // Checked before each detection, so a cancel takes effect once the current
                // detection finishes.
                if (cts.IsCancellationRequested)
                    break;
                
                var detectionResultDto = await calibrationService.DetectCameraGridsAsync(DefaultMaxReprojectionErrorPx, SaveInvalidImages, AcceptFastMovement).ConfigureAwait(true);
                if (detectionResultDto.Validity == DetectedGridValidityType.Valid)
                {
                    // Keeps the worst per-camera average for each valid result; for averages of
                    // 0.4 and 0.7 it records 0.7.
                    var maxReprojectionError = detectionResultDto.AvgReprojectionErrors.Max();
                    maxReprojectionErrors.Add(maxReprojectionError!.Value);
                }

                progressDialog.Value++;
            }

            // NOTE: a bit different from the online version that always expects 2 images obtained from 2 cameras at the same time point.
            //       in this case the data might be anything, each separately.

            return new GridDetectionStats
            {
                TotalPairCount = PrimaryCameraInfo.ImageMaskDto.NumberOfOccurrences,
                DetectedPairCount = maxReprojectionErrors.Count,
                AvgMaxReprojectionError = maxReprojectionErrors.Count > 0 ? maxReprojectionErrors.Average() : 0
            };
        }

        /// <summary>
        /// Writes the page's unit values into the object loaded in OnNavigatedTo and returns that
        /// same object, so the edits stay on it for later calls.
        /// </summary>
        private CalibrationSettingsDto GetCalibrationSettings()
        {
            if (_defaultCalibrationSettings == null)
                throw new InvalidOperationException("Logic error - default calibration settings must be defined.");

            _defaultCalibrationSettings.GridInfo.UnitDistance = UnitDistance;
            _defaultCalibrationSettings.GridInfo.UnitName = LengthUnit;
            return _defaultCalibrationSettings;
        }

        /// <summary>
        /// Returns the message of the first rule that fails, in the order below, or null when every
        /// rule passes.
        /// </summary>
        private string GetValidationErrors()
        {
            if (string.IsNullOrWhiteSpace(MethodName))
                return Strings.MethodNameMissing;

            // The comparison ignores case, so "Test" is rejected when "test" already exists.
            if (_existingMethodNames.Contains(MethodName, StringComparer.OrdinalIgnoreCase))
                return Strings.MethodNameAlreadyExists;
            
            if (PrimaryCameraInfo?.Image == null || SecondaryCameraInfo?.Image == null)
                return Common.Resources.Strings.NotSpecifiedOrEmptyImageFolder;
            
            // Plain string equality, so two paths that differ only in case or form count as
            // different folders.
            if (PrimaryCameraInfo?.ImageFolder == SecondaryCameraInfo?.ImageFolder)
                return Strings.ImageFoldersMustDiffer;

            // The null-propagating comparison treats two missing masks as equal counts.
            if (PrimaryCameraInfo?.ImageMaskDto?.NumberOfOccurrences != SecondaryCameraInfo?.ImageMaskDto?.NumberOfOccurrences)
                return Strings.InconsistentImageCount;
            
            return null;
        }

        #region BoilerPlate
        
        /// <summary>
        /// Raised through OnPropertyChanged with this instance as the sender, and is what the view
        /// listens to for changes to the bound properties.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [SuppressPropertyChangedWarnings]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PropertyChanged.Fody", "4.1.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            (PropertyChanged as System.ComponentModel.PropertyChangedEventHandler)?.Invoke(this, eventArgs);
        }
    
        #endregion
    }
}
