/*
 * Builds a camera model from calibration images stored in a folder, as one step of a wizard. When
 * the compute command fires, it reads the global calibration settings and runs grid detection on
 * each matching file in parallel behind a cancellable progress dialog. If at least two grids are
 * found, it passes them to the calibration service on a background thread. The resulting model is
 * kept in a field that both GetCameraModel and the validation check read, while the RMS error and
 * detected-grid count are exposed as bindable properties. Folder selection is created on the first
 * activation and may be prefilled from the navigation parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Calibration.Resources;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.DataTypes;
using MideNia.Common.Wizard;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Utils.Wpf.Ui.Commands;
using Utils.Wpf.Ui.Dialogs;
using Path = System.IO.Path;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
///     View model for camera model from image files step.
/// </summary>
public class CameraModelFromImageFilesStepVm
    : StepperWizardPageViewModel<SharedCameraModelFromImageFilesWizardData>, ICameraModelFromImageFilesStepVm
{
    private readonly ICameraModelCalibrationService _calibrationService;

    private readonly IGridDetectionService _gridDetectionService;
    private string _detectedGridsInfo;

    private ImageDecimationType _imageDecimationType;
    private ImageFolderSelectionControlViewModel _imageFolderSelection;

    /// <summary>
    /// Stays null until a computation returns a model; while it is null, GetCameraModel throws and
    /// GetValidationErrors reports an error.
    /// </summary>
    private IComputedCameraModel? _computedCameraModel = null!;
    private double? _rmsReprojectionErrorPx;

    /// <summary>
    ///     Creates a new instance of <see cref="CameraModelFromImageFilesStepVm" />.
    /// </summary>
    /// <param name="mediator">Mediator for handling requests.</param>
    /// <param name="dialogService">Dialog service.</param>
    /// <param name="gridDetectionService">Service for grid detection.</param>
    /// <param name="calibrationService">Service for camera calibration.</param>
    /// <param name="dataLocator">
    ///     Locator for shared data.
    /// </param>
    public CameraModelFromImageFilesStepVm(IMediator mediator, IDialogService dialogService,
        IGridDetectionService gridDetectionService, ICameraModelCalibrationService calibrationService,
        StepperWizardSharedDataLocator dataLocator)
        : base(dataLocator, dialogService, mediator)
    {
        _gridDetectionService = gridDetectionService;
        _calibrationService = calibrationService;

        // DetectGridsInFolder checks this assignment and throws if it is missing.
        SharedData.Step = this; // Step is required by SharedData.

        ComputeCameraModelCommand = new DelegateCommand(() =>
        {
            // The async run is started without awaiting; its task is handed to WithLogger together
            // with the log and the dialog service.
            OnComputeCameraModelAsync().WithLogger(Log, DialogService, null);
        });
    }

    /// <inheritdoc />
    public string DetectedGridsInfo
    {
        get => _detectedGridsInfo;
        private set => SetAndRaisePropertyChanged(ref _detectedGridsInfo, value);
    }

    /// <inheritdoc />
    public ImageDecimationType DecimationType
    {
        get => _imageDecimationType;
        set => SetAndRaisePropertyChanged(ref _imageDecimationType, value);
    }


    /// <inheritdoc />
    public ImageFolderSelectionControlViewModel ImageFolderSelection
    {
        get => _imageFolderSelection;
        private set => SetAndRaisePropertyChanged(ref _imageFolderSelection, value);
    }


    /// <inheritdoc />
    protected override bool ConfirmDiscard => true;

    /// <inheritdoc />
    protected override bool IsResetAoiRequired => false;

    /// <inheritdoc />
    protected override RequiredSynchronizationStatus RequiredSynchronizationStatus =>
        RequiredSynchronizationStatus.None;

    /// <inheritdoc />
    public double? RmsReprojectionErrorPx
    {
        get => _rmsReprojectionErrorPx;
        private set => SetAndRaisePropertyChanged(ref _rmsReprojectionErrorPx, value);
    }


    /// <inheritdoc />
    public ICommand ComputeCameraModelCommand { get; }

    /// <inheritdoc />
    public IComputedCameraModel GetCameraModel()
    {
        return _computedCameraModel ?? throw new InvalidOperationException("Camera model is not computed.");
    }


    /// <inheritdoc />
    protected override Task OnActivateAsync(bool initialize)
    {
        if (initialize)
        {
            // Created only on the initializing activation, so later activations keep the folder
            // the user already chose.
            ImageFolderSelection = new ImageFolderSelectionControlViewModel(Mediator, DialogService);
        }

        // Navigation parameters are required on every activation, not only the first.
        if (SharedData.NavigationParameters == null)
        {
            throw new ArgumentNullException("CameraModelOfflineNavigationParameter are expected to be defined.");
        }

        var imageFilePath = NavigationPropertyNames
            .GetCameraModelOfflineParameters(SharedData.NavigationParameters)
            .ImageFilePath;
        // Only the directory part of the path is used, so a path such as images/a.png sets the
        // folder to images.
        if (!string.IsNullOrEmpty(imageFilePath) && ImageFolderSelection != null)
        {
            ImageFolderSelection.ImageFolder = Path.GetDirectoryName(imageFilePath);
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    protected override Task OnDeactivateAsync(bool commit)
    {
        return Task.CompletedTask;
    }


    /// <inheritdoc />
    public override void Cleanup()
    {
        ImageFolderSelection = null!;
        DetectedGridsInfo = null!;

        RmsReprojectionErrorPx = null;
    }

    /// <inheritdoc />
    protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
    {
        return Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());
    }

    /// <inheritdoc />
    protected override string GetValidationErrors()
    {
        // Returns an empty string once a model exists, otherwise the single not-computed message
        // line.
        var errors = new System.Text.StringBuilder();

        if (_computedCameraModel == null)
        {
            errors.AppendLine(Strings.CameraModelNotComputedMsg);
        }

        return errors.ToString();
    }

    private async Task OnComputeCameraModelAsync()
    {
        // Earlier results are cleared first, so values from a previous run are not shown next to a
        // new failure.
        RmsReprojectionErrorPx = null;
        DetectedGridsInfo = null;

        // A missing folder sets the message, and a chosen folder clears any earlier one before
        // HasErrors is checked.
        ErrorMessage = ImageFolderSelection?.ImageFolder == null
            ? Common.Resources.Strings.NotSpecifiedOrEmptyImageFolder
            : null;


        if (HasErrors)
        {
            return;
        }


        // The folder is read again into a local so the rest of the run works with one non-null
        // value.
        var folderPath = ImageFolderSelection?.ImageFolder;
        if (folderPath == null)
        {
            throw new InvalidOperationException("Logic error - ImageFolder is not set.");
        }

        var imageMaskDto = ImageFolderSelection.ImageMaskDto ?? throw new InvalidOperationException("Logic error - ImageMaskDto is not set.");

        var server = await Mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);
        var settings = server.DefaultSettings;

        // The decimation enum's integer value becomes the grid's resolution decimation factor.
        var gridInfoDto = GetGridInfo(settings, (int)DecimationType);

        var imageSize = ImageFolderSelection.ImageResolution;

        using var cts = new CancellationTokenSource();

        // grid detection
        var detectedGrids = await DetectGridsInFolder(gridInfoDto, folderPath, imageMaskDto, cts).ConfigureAwait(true);
        // Cancelling from the progress dialog ends the run without setting a message.
        if (cts.IsCancellationRequested)
        {
            return;
        }


        // At least two grids are needed for calibration; the empty list returned after a detection
        // failure or cancellation also ends up below this threshold.
        if (detectedGrids.Count < 2)
        {
            ErrorMessage = Strings.NotEnoughGridsDetected;
            return;
        }

        // camera model computation
        var resultModel = await ComputeCameraModelAsync(
                detectedGrids,
                gridInfoDto,
                folderPath,
                imageSize,
                settings.UseComplexDistortions
            )
            .ConfigureAwait(true);

        // A null result replaces any earlier model, so validation fails again after a failed
        // computation.
        _computedCameraModel = resultModel;
        if (_computedCameraModel == null)
        {
            return;
        }

        RmsReprojectionErrorPx = _computedCameraModel.RmsReprojectionErrorPx;
        // Shows the detected count over the mask's NumberOfOccurrences; for example, 8 grids
        // against a count of 10 gives 8/10.
        DetectedGridsInfo = $"{Strings.DetectedGrids} {detectedGrids.Count}/{ImageFolderSelection.ImageMaskDto.NumberOfOccurrences}";
    }

    /// <summary>
    /// Copies the grid description from the settings, then overrides the decimation factor and
    /// fixes UnitDistance at 100 whatever the settings hold.
    /// </summary>
    private static CalibrationGridInfoDto GetGridInfo(CalibrationSettingsDto calibrationSettings, int decimationType)
    {
        var gridInfo = CalibrationGridInfoDto.CreateFrom(calibrationSettings.GridInfo);
        gridInfo.ResolutionDecimationFactor = decimationType;
        gridInfo.UnitDistance = 100;
        return gridInfo;
    }

    private async Task<IReadOnlyList<DetectedGridDto>> DetectGridsInFolder(
        CalibrationGridInfoDto gridInfo,
        string folderPath,
        ImageMaskDto imageMask,
        CancellationTokenSource cts)
    {
        if (SharedData.Step == null)
        {
            throw new InvalidOperationException("Logic error - Step is not set.");
        }

        // Only the top folder is searched, using the mask as a file pattern.
        var images = Directory.GetFiles(folderPath, imageMask.ImageMask);
        // The token source is given to the dialog so the user can cancel the detection tasks
        // through it.
        using var dialog = DialogService.ShowProgressDialog(Strings.Detecting, false, cts);
        try
        {
            var detectionTasks = CreateDetectionTasks(images, gridInfo, dialog, cts.Token);

            // Waits for every image; a faulted task rethrows its exception here, and cancelled
            // tasks surface as TaskCanceledException.
            var detectionResults = await Task.WhenAll(detectionTasks).ConfigureAwait(true);

            // Images with no detected grid yield null and are dropped; the remaining results keep
            // the file order.
            return detectionResults.Where(item => item is not null).Cast<DetectedGridDto>().ToList();
        }
        catch (TaskCanceledException)
        {
            // Job cancelled, do nothing.
        }
        catch (Exception e)
        {
            ErrorMessage = Strings.FailedToDetectCalibrationGrids + " " + e.Message;
            Log.Error(@"Failed to detect calibration grids.", e);
        }

        return Array.Empty<DetectedGridDto>();
    }

    private IEnumerable<Task<DetectedGridDto?>> CreateDetectionTasks(
        string[] imagesPaths,
        CalibrationGridInfoDto gridInfo,
        Utils.Wpf.Interfaces.Dialogs.IProgressDialog progressDialog,
        CancellationToken token)
    {
        // Shared by all task closures and incremented atomically so each finished image counts
        // once.
        var completedTasks = 0;

        // Select is lazy, so the per-image thread-pool tasks start only when Task.WhenAll
        // enumerates them.
        return imagesPaths.Select(imagePath => Task.Run(async () =>
        {
            // Only the detected grid is kept; the second tuple element is discarded.
            var (result, _) = await _gridDetectionService.TryDetectAsync(imagePath, gridInfo, null, token).ConfigureAwait(false);
            Interlocked.Increment(ref completedTasks);
            // update only 20 steps
            var progress = completedTasks * 100 / imagesPaths.Length;
            // Integer percent, reported only on multiples of five: 3 of 7 images gives 300/7 = 42
            // and is skipped, while the last image always gives 100.
            if (progress % 5 == 0 || completedTasks == imagesPaths.Length)
            {
                progressDialog.Value = progress;
            }

            return result;
        }, token));
    }


    private async Task<IComputedCameraModel?> ComputeCameraModelAsync(
        IReadOnlyList<DetectedGridDto> detectedGrids,
        CalibrationGridInfoDto gridInfoDto,
        string folderPath,
        GalriNor.Types.Geometry.Size2I imageSize,
        bool useComplexDistortions)
    {
        // Describes the folder as a camera with the given image size for the calibration service.
        var cameraInfoDto = CameraInfoDto.CreateFolderCameraInfo(folderPath, imageSize);

        try
        {
            // The dialog is disposed when the try block exits, whether it succeeds or throws.
            using var progressDialog = DialogService.ShowProgressDialog(Strings.Computing, true);

            // Compute is synchronous, so it runs on the thread pool while the awaiting code
            // resumes on the captured context to update bound properties.
            var result = await Task.Run(() =>
            {
                return _calibrationService
                    .Compute(detectedGrids, cameraInfoDto, gridInfoDto, imageSize, useComplexDistortions);
            }).ConfigureAwait(true);

            return result;
        }
        catch (Exception e)
        {
            // Any failure is shown in the step's message, logged, and turned into a null result.
            ErrorMessage = Strings.ComputationFailed + " " + e.Message;
            Log.Error(@"Failed to compute camera model.", e);
        }

        return null;
    }
}
