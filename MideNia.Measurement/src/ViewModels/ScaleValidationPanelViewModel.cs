using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.DataTypes;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Options;
using MideNia.Common.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Strings = MideNia.Common.Resources.Strings;
using MeasurementStrings = MideNia.Measurement.Resources.Strings;

namespace MideNia.Measurement.ViewModels
    {
    /// <summary>
    /// Represents a ViewModel for panel with options and data that is shown during
    /// scale validation (aka verification) inside <see cref="InspectionViewModel"/>.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ScaleValidationPanelViewModel :
        IScaleValidationPanelViewModel,
        IRealTimeMethodSpecificViewModel
        {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ScaleValidationPanelViewModel));

        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly IRegionManager _regionManager;
        private readonly IImageBatchCollectorFactory _imageBatchCollectorFactory;
        private readonly ISuccessfulCoordinateSystemDetectionFinder _successfulCoordinateSystemDetectionFinder;
        private readonly IScaleValidationService _scaleValidationService;

        private IImageBatchCollector? _imageBatchCollector;
        private IReadOnlyList<string>? _cameraIds;
        private IReadOnlyList<(string, string)>? _stereoPairIds;
        private IReadOnlyList<IComputedCameraModel>? _cameraModels;
        private IReadOnlyList<(IComputedCameraModel, IComputedCameraModel)>? _cameraPairModels;
        private IReadOnlyDictionary<string, int>? _cameraIndexMap;
        private CalibrationSettingsDto? _calibrationSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleValidationPanelViewModel"/> class.
        /// </summary>
        /// <param name="mediator">
        /// Mediator.
        /// </param>
        /// <param name="dialogService">
        /// Service for showing dialogs.
        /// </param>
        /// <param name="regionManager">
        /// Prism region manager.
        /// </param>
        /// <param name="imageBatchCollectorFactory">
        /// Collector used to capture a fixed number of grid images.
        /// </param>
        /// <param name="successfulCoordinateSystemDetectionFinder">
        /// Service for finding first valid camera detection in collected images.
        /// </param>
        /// <param name="scaleValidationService">
        /// Service for calculating deviations and tool position.
        /// </param>
        public ScaleValidationPanelViewModel(
            IMediator mediator,
            IDialogService dialogService,
            IRegionManager regionManager,
            IImageBatchCollectorFactory imageBatchCollectorFactory,
            ISuccessfulCoordinateSystemDetectionFinder successfulCoordinateSystemDetectionFinder,
            IScaleValidationService scaleValidationService)
            {
            _mediator = mediator;
            _dialogService = dialogService;
            _regionManager = regionManager;
            _imageBatchCollectorFactory = imageBatchCollectorFactory;
            _successfulCoordinateSystemDetectionFinder = successfulCoordinateSystemDetectionFinder;
            _scaleValidationService = scaleValidationService;


            // Options are created once and live as long as this view model; activation only
            // refills them.
            ScaleValidationOptions = new ScaleValidationOptions(mediator, isRuntimeContext: true);

            // Exceptions from the asynchronous validation are logged and shown through the dialog
            // service instead of being lost in the command handler.
            ValidateCommand = new DelegateCommand(() => ValidateAsync().WithLogger(Log, dialogService));
            }

        /// <summary>
        /// Gets or sets method identifier.
        /// </summary>
        public string? MethodId { get; set; }

        /// <summary>
        /// Calibration name.
        /// </summary>
        private string? _calibrationName;

        /// <summary>
        /// A value indicating whether the current user genuinely has administrator permission level.
        /// </summary>
        private bool _isAdminLoggedIn;

        /// <summary>
        /// Gets or sets a value indicating whether the method is 3D or 2D.
        /// </summary>
        public bool Is3D { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether measurement panel is activated for user interactions.
        /// </summary>
        public bool IsActivated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the control panel is read-only.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets the name of length units.
        /// </summary>
        public string? LengthUnitName { get; private set; }

        /// <summary>
        /// Gets or sets the view model used to group user interface elements that mark specimen and grid position.
        /// </summary>
        public GridPositionViewModel? GridPositionViewModel { get; private set; }

        /// <summary>
        /// Gets or sets grid background.
        /// </summary>
        public CalibrationGridBackgroundType GridBackground { get; set; }

        /// <summary>
        /// Gets or sets distance between two grid points on the grid in millimeters.
        /// </summary>
        public double GridUnitDistance { get; set; }

        /// <summary>
        /// Gets the view model for scale validation (aka verification) options.
        /// </summary>
        public ScaleValidationOptions ScaleValidationOptions { get; }

        /// <summary>
        /// Gets the command for scale validation.
        /// </summary>
        public ICommand ValidateCommand { get; }

        /// <summary>
        /// Called when current <see cref="IActivatableViewModel"/> has been activated.
        /// </summary>
        /// <returns>
        /// Task.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// If MethodId is <see langword="null"/>.
        /// </exception>
        public async Task OnActivateAsync()
            {
            if (MethodId == null)
                throw new InvalidOperationException("Logic error - method ID must be assigned.");

            _imageBatchCollector = _imageBatchCollectorFactory.Create();

            // Calibration name and admin flag come from the method file and are kept for
            // ValidateAsync, which refuses to run until they are set.
            var methodFileInfo = Is3D ?
                await _mediator.Send(new GetRealtimeMethodFileInfo3D(MethodId)) :
                await _mediator.Send(new GetRealtimeMethodFileInfo2D(MethodId));
            _calibrationName = methodFileInfo.CalibrationName;
            _isAdminLoggedIn = methodFileInfo.IsAdminLoggedIn;

            var calibrationInfo = await _mediator.Send(new GetCurrentCameraCalibrationInfo(MethodId));
            // Distinct keeps a camera that belongs to more than one entry from being captured and
            // loaded twice; the resulting order is the index order used for captured images and
            // for _cameraIndexMap.
            _cameraIds = calibrationInfo.Cameras.SelectMany(c => c.GetCameraIds()).Distinct().ToList();
            var cameraModelSource = Is3D ?
                CameraModelSourceDto.Calibration3D :
                CameraModelSourceDto.Calibration2D;
            // Models are loaded in parallel and then keyed by id, so the order in which the
            // requests finish does not matter.
            var cameraIdModelTuples = await Task.WhenAll(_cameraIds.Select(
                async id =>
                    {
                    var idCopy = id;
                    var computedModel =
                        await _mediator.Send(
                            new GetCameraModelFromRepository(_calibrationName, id, cameraModelSource));
                    return (idCopy, computedModel);
                    }));
            var cameraModels = cameraIdModelTuples.ToDictionary(r => r.idCopy, r => r.computedModel);
            if (Is3D)
                {
                // Each stereo entry is expected to yield at least two ids; only the first two are
                // used, as the left and right camera of the pair. Any other kind of entry in
                // Cameras is skipped in 3D mode.
                _stereoPairIds = calibrationInfo.Cameras.OfType<StereoCameraInfoDto>()
                    .Select(
                        c =>
                            {
                            var ids = c.GetCameraIds();
                            return (ids[0], ids[1]);
                            }).ToList();
                // Both ids of every pair must be in _cameraIds, otherwise the dictionary lookup
                // throws; they are, because _cameraIds is built from the same entries.
                _cameraPairModels = _stereoPairIds
                    .Select(id => (cameraModels[id.Item1], cameraModels[id.Item2])).ToList();
                // Position in _cameraIds is the index into the outer list of images passed to
                // ValidateAsync, because both come from the same camera id list;
                // Validate3DCoreAsync uses this map to pick each pair's two image lists.
                // Reordering or filtering _cameraIds without rebuilding this map would pair images
                // with the wrong camera model.
                _cameraIndexMap = _cameraIds
                    .Select((id, index) => (id, index))
                    .ToDictionary(item => item.id, item => item.index);
                }
            else
                {
                // The order here matches _cameraIds, which Validate2DCoreAsync relies on when it
                // pairs model i with imagesByCamera[i].
                _cameraModels = _cameraIds.Select(id => cameraModels[id]).ToList();
                }

            var globalCalibrationSettings = await _mediator.Send(new GetGlobalCalibrationSettings());
            _calibrationSettings = globalCalibrationSettings.DefaultSettings;

            LengthUnitName = methodFileInfo.UnitName;
            GridBackground = _calibrationSettings.GridInfo.LightBackground ?
                CalibrationGridBackgroundType.Light :
                CalibrationGridBackgroundType.Dark;
            GridUnitDistance = _calibrationSettings.GridInfo.UnitDistance;

            // A grid is placed on top only when the method gives a specimen thickness or diameter;
            // otherwise its position stays unassigned.
            var gridPosition = methodFileInfo.SpecimenThickness != null || methodFileInfo.SpecimenDiameter != null ?
                GridPosition.GridOnSample :
                GridPosition.NoGrid;

            // Thickness wins over diameter, and the global default is used only when the method
            // gives neither.
            var specimenThickness = (double?)methodFileInfo.SpecimenThickness ??
                (double?)methodFileInfo.SpecimenDiameter ?? _calibrationSettings.SpecimenThickness;
            GridPositionViewModel = new GridPositionViewModel(gridPosition)
                {
                GridThickness = _calibrationSettings.GridThickness,
                SpecimenThickness = specimenThickness
                };

            // Options are filled from the global defaults before activation, so whatever
            // OnActivateAsync does starts from these values.
            ScaleValidationOptions.UpdateFromDto(globalCalibrationSettings.ScaleValidationDefaultSettings.Options);
            await ScaleValidationOptions.OnActivateAsync();
            ScaleValidationOptions.IsActivated = true;
            }

        /// <summary>
        /// Called when current <see cref="IActivatableViewModel"/> has been deactivated.
        /// </summary>
        /// <returns>
        /// Task.
        /// </returns>
        public async Task OnDeactivateAsync()
            {
            // Deactivation runs in reverse order of OnActivateAsync: the flag is cleared first,
            // then the options are deactivated.
            ScaleValidationOptions.IsActivated = false;
            await ScaleValidationOptions.OnDeactivateAsync();
            }

        /// <summary>
        /// Validates scale.
        /// </summary>
        /// <returns>
        /// Task.
        /// </returns>
        private async Task ValidateAsync()
            {
            if (_imageBatchCollector == null)
                throw new InvalidOperationException("Logic error - ImageBatchCollector must be initialized.");
            if (_calibrationName == null)
                throw new InvalidOperationException("Logic error - calibration name is not set.");
            if (_cameraIds == null)
                throw new InvalidOperationException("Logic error - camera Ids are not set.");
            if (GridPositionViewModel == null)
                throw new InvalidOperationException("Logic error - selected grid position is not set.");

            // A long acquisition time asks for confirmation first; a negative answer ends the run
            // before any images are captured.
            if (ScaleValidationOptions.IsAcquisitionTimeTooLong)
                {
                string message = ScaleValidationOptions.AcquisitionTimeTooltip +
                    " " +
                    Strings.DoYouWantToContinue;
                var result = await _dialogService.ShowQuestion(Strings.Warning, message);
                if (result.IsNegative())
                    return;
                }
            bool imageAcquisitionFailed = false;
            ScaleValidationResultDto? validationResult = null;
            using var cts = new CancellationTokenSource();
            // The progress dialog gets the token source, so cancelling there stops image
            // collection.
            using (_dialogService.ShowProgressDialog(Strings.ScaleValidationInProgress, true, cts))
                {
                using (var imagesByCamera = await _imageBatchCollector.WaitForImagesAsync(_cameraIds, ScaleValidationOptions.ImageCount, cts.Token))
                    {
                    // A user cancel ends the run silently, with no failure dialog, and the
                    // captured images are still disposed.
                    if (cts.IsCancellationRequested)
                        return;
                    // A null result means the required number of images was not collected, for
                    // example on a timeout; it is reported after the progress dialog has closed.
                    if (imagesByCamera == null)
                        {
                        imageAcquisitionFailed = true;
                        }
                    else
                        {
                        var gridInfo = GetGridInfo();
                        var gridDistanceToReferencePlane = GridPositionViewModel.GetGridOffset();
                        validationResult = Is3D ?
                            await Validate3DCoreAsync(_calibrationName, imagesByCamera, gridInfo, gridDistanceToReferencePlane) :
                            await Validate2DCoreAsync(_calibrationName, imagesByCamera, gridInfo, gridDistanceToReferencePlane);
                        }
                    }
                }

            if (imageAcquisitionFailed)
                {
                Log.Error("Image acquisition timed out before the required number of images was collected.");
                await _dialogService.ShowInfo(Strings.ScaleValidationFailed, Strings.ImageAcquisitionFailed);
                return;
                }

            // A null result at this point means the grid was not found in every image for any
            // camera or camera pair.
            if (validationResult == null)
                {
                Log.Error("Grid was not successfully detected in all images for any camera or camera pair.");
                await _dialogService.ShowInfo(Strings.ScaleValidationFailed, Strings.ScaleValidationInsufficientMeasurements);
                return;
                }

            if (validationResult.IsScaleCompensationRequired)
                {
                string message;
                DialogSettings settings = new DialogSettings();
                // Only administrators get the apply or go-to-calibration choice; for everyone else
                // the dialog is informational only.
                if (_isAdminLoggedIn)
                    {
                    message = validationResult.IsValid ?
                        Strings.ApplyComputedScaleCompensationFactorQuestion + " " +
                        MeasurementStrings.CalibrationChangeAffectsReferencingMethods :
                        MeasurementStrings.ScaleValidationRecalibrationRequiredQuestion;
                    settings.OkButtonText = validationResult.IsValid ? Strings.Apply : MeasurementStrings.GoToCalibration;
                    }
                else
                    {
                    message = validationResult.IsValid ?
                        MeasurementStrings.ScaleValidationAdminApplyRequired :
                        MeasurementStrings.ScaleValidationAdminRecalibrationRequired;
                    }

                var viewModel = new ScaleValidationResultDialogViewModel(validationResult, message);
                var dialogResult = await _dialogService.ShowCustomDialog(viewModel, settings);
                // A non-administrator returns here whatever button was pressed, so only an
                // administrator can change the calibration or navigate away.
                if (dialogResult.IsNegative() || !_isAdminLoggedIn)
                    return;

                // An invalid result cannot be corrected by a factor, so the administrator is taken
                // to recalibration instead.
                if (!validationResult.IsValid)
                    {
                    var navigationParameters = NavigationPropertyNames.CreateCalibrationParameters(_calibrationName, Is3D);
                    _regionManager.RequestNavigate("MainContent", MainContentNames.CalibrationMainPage, navigationParameters);
                    return;
                    }
                // The stored factor is read again at the moment of applying it, not taken from
                // activation, so that a change made in the meantime is still taken into account.
                var oldCalibrationInfo = Is3D ?
                    await _mediator.Send(new GetCameraCalibrationFileInfo3D(_calibrationName, false, false)) :
                    await _mediator.Send(new GetCameraCalibrationFileInfo2D(_calibrationName, false, false));

                // Corrections accumulate by multiplication. For example, a stored factor of 1.002
                // and a measured factor of 0.999 give 1.002 × 0.999 = 1.000998.
                var newScaleCompensationFactor = oldCalibrationInfo.ScaleCompensationFactor * validationResult.ScaleCompensationFactor;
                await _mediator.Send(new ChangeScaleCompensationFactor(_calibrationName, newScaleCompensationFactor, Is3D));
                }
            else
                {
                await _dialogService.ShowInfo(Strings.ScaleValidationResults, Strings.ScaleValidationSuccessfulInfo);
                }
            }

        /// <summary>
        /// Validates before each camera individually.
        /// </summary>
        /// <param name="calibrationName">
        /// Calibration name.
        /// </param>
        /// <param name="imagesByCamera">
        /// Images from all cameras. Outer list contains a list of images per camera.
        /// </param>
        /// <param name="gridInfo">
        /// Grid info.
        /// </param>
        /// <param name="gridDistanceToReferencePlane">
        /// Distance of the grid plane from the reference plane.
        /// </param>
        /// <returns>
        /// Task with deviations.
        /// </returns>
        private async Task<ScaleValidationResultDto?> Validate2DCoreAsync(
            string calibrationName,
            IReadOnlyList<IReadOnlyList<GalriNor.Types.Grid.CameraImageB>> imagesByCamera,
            CalibrationGridInfoDto gridInfo,
            double gridDistanceToReferencePlane)
            {
            if (_cameraModels == null)
                throw new InvalidOperationException("Logic error - camera models are not set.");

            // Camera models and image lists are matched by position only; this works because both
            // follow the order of _cameraIds.
            var calibrationModelWithImagesCollection =
                _cameraModels
                    .Select((m, i) => new CameraImagesWithModelDto(m, imagesByCamera[i]))
                    .ToList();

            // Only the first camera whose detection works is used for validation. Null means none
            // worked, and ValidateAsync reports that as too few measurements.
            var detectionResultDto = await _successfulCoordinateSystemDetectionFinder.FindFirstValidCameraAsync(calibrationModelWithImagesCollection, gridInfo);

            if (detectionResultDto == null)
                {
                return null;
                }

            var validationResult = _scaleValidationService.Validate(calibrationName,
                detectionResultDto,
                gridDistanceToReferencePlane,
                ScaleValidationOptions.CertifiedLength);
            return validationResult;
            }

        /// <summary>
        /// Validates before each camera pair individually.
        /// </summary>
        /// <param name="calibrationName">
        /// Calibration name.
        /// </param>
        /// <param name="imagesByCamera">
        /// Images from all cameras. Outer list contains a list of images per camera.
        /// </param>
        /// <param name="gridInfo">
        /// Grid info.
        /// </param>
        /// <param name="gridDistanceToReferencePlane">
        /// Distance of the grid plane from the reference plane.
        /// </param>
        /// <returns>
        /// Task with deviations.
        /// </returns>
        private async Task<ScaleValidationResultDto?> Validate3DCoreAsync(
            string calibrationName,
            IReadOnlyList<IReadOnlyList<GalriNor.Types.Grid.CameraImageB>> imagesByCamera,
            CalibrationGridInfoDto gridInfo,
            double gridDistanceToReferencePlane)
            {
            if (_stereoPairIds == null)
                throw new InvalidOperationException("Logic error - stereo pair Ids are not set.");
            if (_cameraPairModels == null)
                throw new InvalidOperationException("Logic error - camera pair models are not set.");
            if (_cameraIndexMap == null)
                throw new InvalidOperationException("Logic error - camera index map is not set.");

            // Each pair gets the image lists of its own two cameras through _cameraIndexMap,
            // because the images are stored per camera and not per pair.
            var calibrationModelWithImagesCollection =
                _cameraPairModels
                    .Select((m, i) => new StereoCameraPairImagesWithModelsDto(
                        m.Item1,
                        m.Item2,
                        imagesByCamera[_cameraIndexMap[_stereoPairIds[i].Item1]],
                        imagesByCamera[_cameraIndexMap[_stereoPairIds[i].Item2]]))
                    .ToList();

            var detectionResultDto =
                    await _successfulCoordinateSystemDetectionFinder.FindFirstValidCameraPairAsync(
                        calibrationModelWithImagesCollection,
                        gridInfo);

            if (detectionResultDto == null)
                {
                return null;
                }

            var validationResult = _scaleValidationService.Validate(calibrationName,
                detectionResultDto,
                gridDistanceToReferencePlane,
                ScaleValidationOptions.CertifiedLength);
            return validationResult;
            }

        /// <summary>
        /// Returns grid parameters with parameters that are currently set on GUI.
        /// </summary>
        /// <returns>
        /// Grid parameters.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// If <see cref="_calibrationSettings"/> is <see langword="null"/>.
        /// </exception>
        private CalibrationGridInfoDto GetGridInfo()
            {
            if (_calibrationSettings == null)
                {
                throw new InvalidOperationException("Logic error - calibration settings are not set.");
                }

            // The grid is built from the global settings, with the background, unit distance and
            // unit name shown on the panel placed over them, so what the user edits is what
            // detection sees.
            var gridInfo = CalibrationGridInfoDto.CreateFrom(_calibrationSettings.GridInfo);

            gridInfo.LightBackground = GridBackground == CalibrationGridBackgroundType.Light;
            gridInfo.UnitDistance = GridUnitDistance;
            gridInfo.UnitName = LengthUnitName;
            return gridInfo;
            }
        }
    }
