/*
 * Builds a new offline 3D method from two image folders, one per camera, by calibrating the stereo
 * pair from grid images. OnNavigatedTo loads the existing method names, the 3D calibration names
 * and the global default calibration settings, and seeds the unit fields from them. OK then runs a
 * chain of steps: validate the input, create a calibration service, detect grids behind a progress
 * dialog, compute the calibration on a worker thread, apply the default coordinate system, ask the
 * user to confirm a statistics dialog, create the method, and navigate back. The names and
 * settings loaded on navigation must be present before OK, or validation and
 * GetCalibrationSettings cannot do their work. API commands are blocked while the page is shown
 * and allowed again when the user navigates away.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Common.Navigation;
using MideNia.Common.Services;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using Privenex.WpfUtils.Resources;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using OfflineMethodStrings = MideNia.PostProcess.Resources.Strings;
using CalibrationStrings = MideNia.Calibration.Resources.Strings;

namespace MideNia.PostProcess.ViewModels
{
    public class OfflineMethod3dWizardPageVm : IOfflineMethod3dWizardPageVm, INavigationAware, INotifyPropertyChanged
    {
        /// <summary>
        /// Fixed limit passed as the first argument of every DetectCameraGridsAsync call; it and
        /// the two flags below stay the same for the whole detection loop.
        /// </summary>
        private const double DefaultMaxReprojectionErrorPx = 5;
        private const bool SaveInvalidImages = false;
        private const bool AcceptFastMovement = true;

        private static readonly ILogger Log = LogManager.GetLogger(typeof(AddRecordPageVm));

        private readonly IGridImagesProviderFactory _gridImagesProviderFactory;
        private readonly Utils.Wpf.Ui.Dialogs.IDialogService _dialogService;
        private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;
        private readonly IMediator _mediator;

        /// <summary>
        /// Captured in OnNavigatedTo; while it is null, both Cancel and a successful OK leave the
        /// page where it is.
        /// </summary>
        private IRegionNavigationJournal? _journal;
        /// <summary>
        /// Filled on navigation and checked case-insensitively in GetValidationErrors. Both lists
        /// start empty and are not cleared in OnNavigatedFrom, so a failed load keeps the previous
        /// visit's lists, or empty ones on the first visit.
        /// </summary>
        private IReadOnlyList<string> _existingMethodNames = Array.Empty<string>();
        private IReadOnlyList<string> _existingCalibrationIds = Array.Empty<string>();
        /// <summary>
        /// Stays null if loading fails in OnNavigatedTo, and GetCalibrationSettings then throws
        /// when OK reaches calibration.
        /// </summary>
        private CalibrationSettingsDto? _defaultCalibrationSettings;

        private string? _errorMessage;
        private FolderCameraInfoViewModel? _primaryCameraInfo;
        private FolderCameraInfoViewModel? _secondaryCameraInfo;
        private string? _methodName;
        private string? _lengthUnit;
        private double _unitDistance;

        public OfflineMethod3dWizardPageVm(IGridImagesProviderFactory gridImagesProviderFactory,
                                           IApiCommandAvailabilityService apiCommandAvailabilityService,
                                           Utils.Wpf.Ui.Dialogs.IDialogService dialogService,
                                           IMediator mediator)
        {
            _gridImagesProviderFactory = gridImagesProviderFactory;
            _dialogService = dialogService;
            _apiCommandAvailabilityService = apiCommandAvailabilityService;
            _mediator = mediator;

            // DelegateCommand takes an Action, which cannot await, so the task from
            // ConfirmPageAsync is handed to WithLogger along with this page's logger and dialog
            // service.
            OkCommand = new DelegateCommand(() => ConfirmPageAsync().WithLogger(Log, _dialogService));
            CancelCommand = new DelegateCommand(() => _journal?.GoBack());
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Computed from ErrorMessage, so a null, empty or whitespace-only message counts as no
        /// error.
        /// </summary>
        public bool HasErrors => !string.IsNullOrWhiteSpace(ErrorMessage);

        public string? ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorMessage = value;
                // HasErrors has no backing field, so the setter raises its change along with
                // ErrorMessage so that bindings read both again.
                RaisePropertyChanged(nameof(HasErrors));
                RaisePropertyChanged();
            }
        }

        public FolderCameraInfoViewModel? PrimaryCameraInfo
        {
            get => _primaryCameraInfo;
            private set
            {
                if (Equals(_primaryCameraInfo, value))
                {
                    return;
                }

                _primaryCameraInfo = value;
                RaisePropertyChanged();
            }
        }

        public FolderCameraInfoViewModel? SecondaryCameraInfo
        {
            get => _secondaryCameraInfo;
            private set
            {
                if (Equals(_secondaryCameraInfo, value))
                {
                    return;
                }

                _secondaryCameraInfo = value;
                RaisePropertyChanged();
            }
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// The same value becomes both the method name and the calibration name in
        /// CreateEmptyOfflineMethod, which is why validation checks it against both name lists.
        /// </summary>
        public string? MethodName
        {
            get => _methodName;
            set
            {
                if (string.Equals(_methodName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _methodName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the length unit.
        /// The unit is used to calibrate measuring system.
        /// </summary>
        public string? LengthUnit
        {
            get => _lengthUnit;
            set
            {
                if (string.Equals(_lengthUnit, value, StringComparison.Ordinal))
                {
                    return;
                }

                _lengthUnit = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the unit distance.
        /// The unit distance is used to calibrate measuring system.
        /// </summary>
        public double UnitDistance
        {
            get => _unitDistance;
            set
            {
                // Exact floating-point comparison: any change in the value, however small, raises
                // a notification.
                if (_unitDistance == value)
                {
                    return;
                }

                _unitDistance = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Async void because the INavigationAware signature returns void; failures from the
        /// mediator calls are logged and shown in a dialog rather than passed to the caller.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The using declaration releases the lock only when the method ends, so it is held
            // across every await below.
            using var navigationLock = await navigationContext.GetGlobalNavigationLock().LockAsync();

            // Stays blocked for as long as the page is shown; OnNavigatedFrom allows the commands
            // again.
            _apiCommandAvailabilityService.BlockApiCommands();
            _journal = navigationContext.NavigationService.Journal;
            // Each visit gets fresh camera view models, and OnNavigatedFrom sets both to null.
            PrimaryCameraInfo = new FolderCameraInfoViewModel(_mediator, _dialogService);
            SecondaryCameraInfo = new FolderCameraInfoViewModel(_mediator, _dialogService);
            try
            {
                // Realtime and offline 3D methods are listed, so a new offline method cannot take the
                // name of any existing 3D method.
                var existingMethodNames = await _mediator.Send(new GetAllExistingMethodNames(true)).ConfigureAwait(true);
                _existingMethodNames = existingMethodNames;

                // A separate list of 3D calibration names is needed because the new calibration
                // takes the method's name.
                existingMethodNames = await _mediator.Send(new GetAllCalibrationNames3D()).ConfigureAwait(true);
                _existingCalibrationIds = existingMethodNames;

                var globalCalibrationSettingsDto = await _mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);
                // The unit fields are seeded from the default grid info; the user's edits are
                // written back into the same settings object by GetCalibrationSettings.
                _defaultCalibrationSettings = globalCalibrationSettingsDto.DefaultSettings;
                var gridInfo = _defaultCalibrationSettings.GridInfo;
                LengthUnit = gridInfo.UnitName;
                UnitDistance = gridInfo.UnitDistance;
            }
            catch (Exception ex)
            {
                // If a step fails, the steps after it in the try block do not run: the name lists
                // keep their earlier values and the settings may remain null.
                await Log.DialogTaskExceptionAsync(ex, _dialogService).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The same instance handles every navigation request to this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>
        /// Clears the input for this visit only; LengthUnit and UnitDistance are left alone and are
        /// overwritten on the next successful OnNavigatedTo.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            PrimaryCameraInfo = null;
            SecondaryCameraInfo = null;
            ErrorMessage = null;
            MethodName = null;

            _apiCommandAvailabilityService.AllowApiCommands();
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }

        private void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Any early return leaves the user on the page; only a created method leads to GoBack.
        /// </summary>
        private async Task ConfirmPageAsync()
        {
            // A null result clears any earlier message, and a non-null result stops the command
            // here with the message shown.
            ErrorMessage = GetValidationErrors();
            if (HasErrors)
            {
                return;
            }

            // GetValidationErrors already returns an error for a blank name or a missing camera,
            // so these throws guard the state that validation establishes.
            if (MethodName == null)
            {
                throw new InvalidOperationException("Logic error - method name must be specified.");
            }

            if (PrimaryCameraInfo == null || SecondaryCameraInfo == null)
            {
                throw new InvalidOperationException("Logic error - valid image source must be specified.");
            }

            // Null covers a cancelled detection, too few grids, a failed computation, a failed
            // coordinate system and a declined statistics dialog. All of these except the cancel
            // and the declined dialog have already shown their own message.
            var calibration = await Calibrate().ConfigureAwait(true);
            if (calibration == null)
            {
                return;
            }

            // Both resolutions are read again here to build the method's areas of interest.
            if (await CreateEmptyOfflineMethod(calibration, PrimaryCameraInfo.ImageResolution, SecondaryCameraInfo.ImageResolution))
            {
                _journal?.GoBack();
            }
        }

        /// <summary>
        /// The steps run in a fixed order: build the stereo camera info and settings, create the
        /// image provider and the service, detect grids, check the grid count, compute, apply the
        /// coordinate system, and confirm the statistics. Each failed step returns null.
        /// </summary>
        private async Task<IComputedCalibration?> Calibrate()
        {
            if (PrimaryCameraInfo?.ImageFolder == null ||
                SecondaryCameraInfo?.ImageFolder == null ||
                PrimaryCameraInfo?.ImageMaskDto == null ||
                SecondaryCameraInfo?.ImageMaskDto == null)
            {
                throw new InvalidOperationException("Logic error - valid image source must be specified.");
            }

            // Index 0 is always the primary camera and index 1 the secondary, matching the order
            // of the stereo camera info.
            var imageFolders = new[] { PrimaryCameraInfo.ImageFolder, SecondaryCameraInfo.ImageFolder };
            var imageMasks = new[] { PrimaryCameraInfo.ImageMaskDto, SecondaryCameraInfo.ImageMaskDto };
            var primaryCameraInfo = CameraInfoDto.CreateFolderCameraInfo(PrimaryCameraInfo.ImageFolder, PrimaryCameraInfo.ImageResolution);
            var secondaryCameraInfo = CameraInfoDto.CreateFolderCameraInfo(SecondaryCameraInfo.ImageFolder, SecondaryCameraInfo.ImageResolution);
            var stereoCameraInfo = new StereoCameraInfoDto(primaryCameraInfo, secondaryCameraInfo);

            // Called before the service is created so that the request carries the unit name and
            // distance the user entered.
            var calibrationSettings = GetCalibrationSettings();

            var imagesProvider = _gridImagesProviderFactory.Create(imageFolders, imageMasks);

            var request = new CreateStandardGridCalibrationService3D(imagesProvider, stereoCameraInfo, calibrationSettings);
            var calibrationService = await _mediator.Send(request).ConfigureAwait(true);

            // Passed to the progress dialog and checked in the detection loop; if cancellation was
            // requested, the method returns null without showing a message.
            using var cts = new CancellationTokenSource();
            var detectionStats = await DetectCalibrationImages(imagesProvider, calibrationService, cts).ConfigureAwait(true);
            if (cts.IsCancellationRequested)
            {
                return null;
            }

            if (!calibrationService.HasEnoughDetectedGrids)
            {
                await _dialogService.ShowInfo(Strings.Error, OfflineMethodStrings.NotEnoughGridsDetected).ConfigureAwait(true);
                return null;
            }

            // A null result means the computation threw, and ComputeCalibrationAsync has already
            // logged the exception.
            var calibration = await ComputeCalibrationAsync(calibrationService).ConfigureAwait(true);
            if (calibration == null)
            {
                await _dialogService.ShowInfo(Strings.Error, CalibrationStrings.ComputationFailed).ConfigureAwait(true);
                return calibration;
            }

            // These grids are the input to TrySetDefaultCoordinateSystem;
            // ApplyDefaultCoordinateSystem treats null grids as a failure.
            var bestCalibrationGrids = calibrationService.GetBestDetectedGrids();

            if (!await ApplyDefaultCoordinateSystem(calibration, bestCalibrationGrids))
            {
                return null;
            }

            var offlineCalib3DStatisticsDialogVm = new OfflineCalib3dStatisticsDialogVm(detectionStats);
            var okCancelDialogSettings = new Utils.Wpf.Ui.Dialogs.DialogSettings
            {
                OkButtonText = OfflineMethodStrings.Proceed
            };
            var dialogResult = await _dialogService.ShowCustomDialog(offlineCalib3DStatisticsDialogVm, okCancelDialogSettings).ConfigureAwait(true);
            // Only an affirmative close of the statistics dialog, whose OK button reads Proceed,
            // passes the calibration on.
            return dialogResult.IsAffirmative() ? calibration : null;
        }

        /// <summary>
        /// A method created under the name "RigA" also gets a calibration named "RigA". Failures
        /// are logged and shown in a dialog, and false is returned so the page stays open.
        /// </summary>
        private async Task<bool> CreateEmptyOfflineMethod(IComputedCalibration calibration, GalriNor.Types.Geometry.Size2I primaryImageResolution, GalriNor.Types.Geometry.Size2I secondaryImageResolution)
        {
            bool success = false;

            var method3dConfigDto = new Method3dConfigDto
            {
                CalibrationName = MethodName,
                MethodName = MethodName,
            };
            // One AoI is built from each camera's image resolution, primary first and secondary
            // second, in the same order as the image folders.
            var imageSetupDto = new ImageSetupDto
            {
                AoIs = new[]
                {
                    new GalriNor.Types.Geometry.Rectangle2I(primaryImageResolution),
                    new GalriNor.Types.Geometry.Rectangle2I(secondaryImageResolution)
                }
            };

            try
            {
                var createMethodRequest = new CreateOfflineMethodCommand(method3dConfigDto, imageSetupDto, new[] { calibration });
                await _mediator.Send(createMethodRequest).ConfigureAwait(true);
                success = true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to create 3D Offline Method.", ex);
                await _dialogService.ShowInfo(Strings.Error, OfflineMethodStrings.CreateOfflineMethodFailed).ConfigureAwait(true);
            }

            return success;
        }

        /// <summary>
        /// Fails, with an error dialog, when bestGrids is null or when the mediator reports false;
        /// success shows no dialog.
        /// </summary>
        private async Task<bool> ApplyDefaultCoordinateSystem(IComputedCalibration calibration, IDetectedStereoGrids bestGrids)
        {
            var success = false;
            if (bestGrids != null)
            {
                var trySetDefaultCoordinateSystem = new TrySetDefaultCoordinateSystem(calibration, bestGrids);
                success = await _mediator.Send(trySetDefaultCoordinateSystem).ConfigureAwait(true);
            }

            if (!success)
            {
                await _dialogService.ShowInfo(Strings.Error, CalibrationStrings.FailedToUseDefaultCoordSystem).ConfigureAwait(true);
            }

            return success;
        }

        /// <summary>
        /// Task.Run keeps the long computation off the UI thread. Any exception is logged and
        /// swallowed, so the caller sees only a null result.
        /// </summary>
        private static async Task<IComputedCalibration?> ComputeCalibrationAsync(IGridCalibrationService3D calibrationService)
        {
            IComputedCalibration? calibration = null;

            try
            {
                await Task.Run(() => calibration = calibrationService.ComputeAndGetCalibration());
            }
            catch (Exception ex)
            {
                Log.Error("Failed to compute calibration.", ex);
            }

            return calibration;
        }

        private async Task<GridDetectionStats> DetectCalibrationImages(
            IGridImagesProvider imagesProvider,
            IGridCalibrationService3D calibrationService,
            CancellationTokenSource cts)
        {
            // The mask count below drives both the progress maximum and the reported total.
            if (PrimaryCameraInfo?.ImageMaskDto == null)
            {
                throw new InvalidOperationException("Logic error - ImageMaskDto must be specified.");
            }

            using var progressDialog = _dialogService.ShowProgressDialog(OfflineMethodStrings.DetectionInProgress, false, cts);
            // Only the primary mask count is used; validation has already required the secondary
            // count to be equal.
            progressDialog.Max = PrimaryCameraInfo.ImageMaskDto.NumberOfOccurrences;
            progressDialog.Value = 0;

            var maxReprojectionErrors = new List<double>();

            // The loop body never uses imagesProvider directly: it ends when HasNext turns false
            // or when cancellation is seen at the top of an iteration.
            while (imagesProvider.HasNext)
            {
                if (cts.IsCancellationRequested)
                {
                    break;
                }

                var gridsPair = await calibrationService.DetectCameraGridsAsync(
                    DefaultMaxReprojectionErrorPx,
                    SaveInvalidImages,
                    AcceptFastMovement).ConfigureAwait(true);

                // Only valid pairs are counted. For each one, the largest per-camera average error
                // is recorded: averages of 0.4 and 0.7 record 0.7.
                if (gridsPair.Validity == DetectedGridValidityType.Valid)
                {
                    var maxReprojectionError = gridsPair.AvgReprojectionErrors.Max();
                    maxReprojectionErrors.Add(maxReprojectionError.Value);
                }

                // The progress bar advances on every iteration, whether or not the pair was valid.
                progressDialog.Value++;
            }

            // Recorded values of 0.7 and 0.5 give an average of 0.6, and none gives 0.
            // TotalPairCount comes from the mask, not from the number of iterations.
            return new GridDetectionStats
            {
                TotalPairCount = PrimaryCameraInfo.ImageMaskDto.NumberOfOccurrences,
                DetectedPairCount = maxReprojectionErrors.Count,
                AvgMaxReprojectionError = maxReprojectionErrors.Count > 0 ? maxReprojectionErrors.Average() : 0
            };
        }

        /// <summary>
        /// Writes the page's unit values into the cached default settings object and returns that
        /// same instance, so the edits stay in _defaultCalibrationSettings for later calls.
        /// </summary>
        private CalibrationSettingsDto GetCalibrationSettings()
        {
            if (_defaultCalibrationSettings == null)
            {
                throw new InvalidOperationException("Logic error - default calibration settings must be defined.");
            }

            _defaultCalibrationSettings.GridInfo.UnitDistance = UnitDistance;
            _defaultCalibrationSettings.GridInfo.UnitName = LengthUnit;

            return _defaultCalibrationSettings;
        }

        /// <summary>
        /// Returns the message of the first failing check, in this order, or null when all checks
        /// pass. For example, "probe" when "PROBE" is an existing calibration gives the
        /// calibration-name error before the method-name check runs.
        /// </summary>
        private string? GetValidationErrors()
        {
            if (string.IsNullOrWhiteSpace(MethodName))
            {
                return OfflineMethodStrings.MethodNameMissing;
            }

            if (_existingCalibrationIds.Contains(MethodName, StringComparer.InvariantCultureIgnoreCase))
            {
                return CalibrationStrings.CalibrationNameAlreadyExists;
            }

            if (_existingMethodNames.Contains(MethodName, StringComparer.InvariantCultureIgnoreCase))
            {
                return OfflineMethodStrings.MethodNameAlreadyExists;
            }

            if (PrimaryCameraInfo?.Image == null || SecondaryCameraInfo?.Image == null)
            {
                return Common.Resources.Strings.NotSpecifiedOrEmptyImageFolder;
            }

            if (PrimaryCameraInfo?.ImageFolder == SecondaryCameraInfo?.ImageFolder)
            {
                return OfflineMethodStrings.ImageFoldersMustDiffer;
            }

            // The counts must match because detection progress and the statistics are based on the
            // primary count alone.
            if (PrimaryCameraInfo?.ImageMaskDto?.NumberOfOccurrences != SecondaryCameraInfo?.ImageMaskDto?.NumberOfOccurrences)
            {
                return OfflineMethodStrings.InconsistentImageCount;
            }

            return null;
        }
    }
}
