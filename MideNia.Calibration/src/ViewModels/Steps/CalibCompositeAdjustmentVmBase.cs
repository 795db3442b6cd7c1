/*
 * Drives a composite stereo calibration adjustment step. It loads adjusted calibrations and camera
 * pairs, then places one caliper line and one detachable coordinate system per pair on an image
 * canvas. The user edits these markers and enters physical lengths, and the step builds scaled
 * calibrations from them. InitializeAsync must run before the marker, mapper and scaling members
 * are used; it fills the settings, calibrations, initial scale parameters, camera accessor, image
 * sizes and mapper, then builds markers in parallel lists indexed by pair. CommitCaliper and
 * CommitCoordinateSystem refresh last-valid caches, and toggling AreOtherPairedCamerasShown
 * restores the markers from them. GetScaledCalibrationAsync turns the current lengths into
 * per-pair factors for a joiner obtained through the mediator, and Cleanup resets the state so
 * InitializeAsync can run again.
 */
using System;
using MideNia.Common.Options;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Common;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using MediatR;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using GalriNor.Types.Utilities;
using CommonStrings = MideNia.Common.Resources.Strings;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Base class for common composite calibration view model code.
    /// </summary>
    public abstract class CalibCompositeAdjustmentVmBase : ICalibCompositeAdjustmentVm, IActivatableViewModel,
        ICorrespondenceFinderOptionsOwner, IImageCanvasViewModel, INotifyPropertyChanged, IWizardStepVm
    {
        #region Private Fields

        private readonly IDialogService _dialogService;
        private readonly ICaliper3dViewModelFactory _caliper3dViewModelFactory;
        private readonly IDetachableCoordinateSystemViewModelFactory _coordinateSystem3dViewModelFactory;
        /// <summary>
        /// One marker per pair, appended by InitializeMarkers. Index i lines up with
        /// _caliperLengths, _lastValidCaliperLines and AdjustedCalibrations at index i. Entries are
        /// cast to Caliper3dViewModel throughout, so only that type can be stored here.
        /// </summary>
        private readonly ObservableCollection<ILineMarkerViewModel> _caliperLines =
            new ObservableCollection<ILineMarkerViewModel>();
        /// <summary>
        /// Physical length per caliper, in LengthUnitName. Each entry is subscribed to
        /// LengthVmOnPropertyChanged, and ClearCaliperLengths removes that subscription.
        /// </summary>
        private readonly ObservableCollection<PhysicalLengthViewModel> _caliperLengths =
            new ObservableCollection<PhysicalLengthViewModel>();
        /// <summary>
        /// Last committed 3D line per caliper. CommitCaliper replaces entries, and its Length is
        /// the baseline for the length ratio there. The AreOtherPairedCamerasShown setter moves
        /// markers back to these lines.
        /// </summary>
        private readonly IList<Line3D> _lastValidCaliperLines = new List<Line3D>();
        /// <summary>
        /// One coordinate-system marker per pair, in the same order as the calipers. Entries are
        /// cast to DetachableCoordinateSystemViewModel wherever they are used.
        /// </summary>
        private readonly ObservableCollection<IDetachableCoordinateSystemViewModel> _coordinateSystems =
            new ObservableCollection<IDetachableCoordinateSystemViewModel>();
        /// <summary>
        /// Last committed coordinate system per pair. It is replaced only by CommitCoordinateSystem
        /// and read back when the shown cameras are switched.
        /// </summary>
        private readonly IList<DetachableCoordinateSystemDto> _lastValidCoordinateSystems =
            new List<DetachableCoordinateSystemDto>();
        /// <summary>
        /// Sizes of the images currently shown, taken from the accessor's AoIs. They depend on
        /// AreOtherPairedCamerasShown and bound the checks in IsCameraPointValid. The field is null
        /// before InitializeAsync and an empty array after Cleanup.
        /// </summary>
        private IReadOnlyList<Size2I> _aoiSizes;
        private CalibrationGridInfoDto _calibrationGridInfo;
        private IDisplayCoordinatesMapperWithOptions3D _coordinatesMapper;
        private bool _areOtherPairedCamerasShown;
        /// <summary>
        /// Scale and average pixel size read from each adjusted calibration during InitializeAsync,
        /// in pair order. They set the initial displayed lengths and are reused as-is while
        /// IsScaleLocked is true.
        /// </summary>
        private (double Scale, double AvgPixelSize)[] _initialScaleParameters;
        private IReadOnlyList<IComputedCalibration3D> _adjustedCalibrations;
        private IStereoCameraAccessor _stereoCameraAccessor;
        private IReadOnlyList<Rectangle2I> _alignmentGrids;
        private string _lengthUnitName;
        private bool _isActivated;
        private bool _isCanvasHidden;
        /// <summary>
        /// Starts locked; Cleanup sets it back to true.
        /// </summary>
        private bool _isAttachmentToOriginLocked = true;
        private IImageCanvasView _imageCanvas;

        #endregion

        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dialogService">Dialog service.</param>
        /// <param name="mediator">Mediator.</param>
        /// <param name="caliper3dViewModelFactory">Caliper 3D view model factory.</param>
        /// <param name="coordinateSystem3dViewModelFactory">Coordinate system 3D view model factory.</param>
        /// <param name="optionsFactory">Options factory.</param>
        /// <param name="deviceControlViewModel">Device control view model.</param>
        /// <param name="cameraControlViewModel">Camera control view model.</param>
        protected CalibCompositeAdjustmentVmBase(
            IDialogService dialogService,
            IMediator mediator,
            ICaliper3dViewModelFactory caliper3dViewModelFactory,
            IDetachableCoordinateSystemViewModelFactory coordinateSystem3dViewModelFactory,
            IComputationOptionsFactory optionsFactory,
            IDeviceControlViewModel deviceControlViewModel,
            ICameraControlViewModel cameraControlViewModel)
        {
            // The dialog service, mediator, both factories and the options factory are required.
            // The device and camera control view models may be null, and every later use checks
            // for that.
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            Mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _caliper3dViewModelFactory = caliper3dViewModelFactory ??
                                       throw new ArgumentNullException(nameof(caliper3dViewModelFactory));
            _coordinateSystem3dViewModelFactory = coordinateSystem3dViewModelFactory ??
                                                throw new ArgumentNullException(nameof(coordinateSystem3dViewModelFactory));
            OptionsFactory = optionsFactory ?? throw new ArgumentNullException(nameof(optionsFactory));
            DeviceControlViewModel = deviceControlViewModel;

            CameraControlViewModel = cameraControlViewModel;

            if (DeviceControlViewModel != null)
            {
                DeviceControlViewModel.IsSynchronizationControlAvailable = true;
            }

            if (CameraControlViewModel != null)
            {
                // AoI selection is not supposed to be used for calibration modules
                CameraControlViewModel.IsAoiSelectionVisible = false;

                CameraControlViewModel.IsIndependentShutterAvailable = true;
            }

            // The read-only wrappers let bindings observe changes while only this class can add or
            // remove entries.
            CaliperLines = new ReadOnlyObservableCollection<ILineMarkerViewModel>(_caliperLines);
            CaliperLengths = new ReadOnlyObservableCollection<PhysicalLengthViewModel>(_caliperLengths);
            CoordinateSystems = new ReadOnlyObservableCollection<IDetachableCoordinateSystemViewModel>(_coordinateSystems);
            // The options start from the factory, and InitializeAsync then overwrites them with
            // GetInitialCorrespondenceFinderOptions.
            CorrespondenceFinderOptions = new CorrespondenceFinderOptions(dialogService, optionsFactory);

            // Hides the canvas while the notification reports an open modal dialog, and shows it
            // again when a later notification reports none.
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(
                ntx =>
                {
                    IsCanvasHidden = ntx.AnyModalDialogOpen;
                });
        }

        #endregion

        #region public properties

        /// <summary>
        /// View model offering corresponding finder controls.
        /// </summary>
        public CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }

        /// <summary>
        /// Calibration grid length unit name.
        /// </summary>
        public string LengthUnitName
        {
            get => _lengthUnitName;
            private set
            {
                // Ordinal comparison, so only a real change of the text raises a notification.
                if (string.Equals(_lengthUnitName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _lengthUnitName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Grid rectangles in image coordinates. <c>null</c> if the grids are not available.
        /// </summary>
        public IReadOnlyList<Rectangle2I> AlignmentGrids
        {
            get => _alignmentGrids;
            set
            {
                if (Equals(_alignmentGrids, value))
                {
                    return;
                }

                _alignmentGrids = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Collection of caliper lines.
        /// </summary>
        public ReadOnlyObservableCollection<ILineMarkerViewModel> CaliperLines { get; }

        /// <summary>
        /// Lengths corresponding to caliper lines.
        /// </summary>
        public ReadOnlyObservableCollection<PhysicalLengthViewModel> CaliperLengths { get; }

        /// <summary>
        /// Coordinate systems in 3D.
        /// </summary>
        public ReadOnlyObservableCollection<IDetachableCoordinateSystemViewModel> CoordinateSystems { get; }

        /// <summary>
        /// Calibration operated based on adjusted geometry.
        /// </summary>
        protected IReadOnlyList<IComputedCalibration3D> AdjustedCalibrations
        {
            get => _adjustedCalibrations;
            private set
            {
                if (Equals(_adjustedCalibrations, value))
                {
                    return;
                }

                _adjustedCalibrations = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stereo camera accessor. Assigned from <see cref="CreateStereoCameraAccessor"/>.
        /// </summary>
        public IStereoCameraAccessor StereoCameraAccessor
        {
            get => _stereoCameraAccessor;
            private set
            {
                if (Equals(_stereoCameraAccessor, value))
                {
                    return;
                }

                _stereoCameraAccessor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True iff this module canvas commands and properties will be active. False means the module is inactive.
        /// </summary>
        public bool IsActivated
        {
            get => _isActivated;
            set
            {
                if (_isActivated == value)
                {
                    return;
                }

                _isActivated = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Activation hooks do nothing here; derived steps can override them.
        /// </summary>
        public virtual Task OnActivateAsync() => Task.CompletedTask;
        
        public virtual Task OnDeactivateAsync() => Task.CompletedTask;

        /// <summary>
        /// True iff the canvas is hidden (e.g. while a modal dialog is open).
        /// </summary>
        public bool IsCanvasHidden
        {
            get => _isCanvasHidden;
            set
            {
                if (_isCanvasHidden == value)
                {
                    return;
                }

                _isCanvasHidden = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// View model for camera controls display.
        /// </summary>
        public ICameraControlViewModel CameraControlViewModel { get; }

        /// <summary>
        /// View model for device info and controls display.
        /// </summary>
        public IDeviceControlViewModel DeviceControlViewModel { get; }

        /// <summary>
        /// True iff the other cameras of the pairs are shown.
        /// </summary>
        public bool AreOtherPairedCamerasShown
        {
            get => _areOtherPairedCamerasShown;
            set
            {
                if (_areOtherPairedCamerasShown == value)
                {
                    return;
                }

                _areOtherPairedCamerasShown = value;
                OnPropertyChanged();

                // Before InitializeAsync or after Cleanup there is no accessor, so only the flag
                // changes. InitializeAsync reads the flag later when it computes the image sizes.
                if (StereoCameraAccessor == null)
                {
                    return;
                }

                // The AoIs are requested with the inverse of the flag, and the sizes are
                // recomputed so the canvas layout and the bounds checks match the newly shown
                // cameras.
                _aoiSizes = StereoCameraAccessor.GetImageAoIs(!AreOtherPairedCamerasShown)
                    .Select(o => o.Size)
                    .ToArray();
                if (ImageCanvas != null)
                {
                    // Passes true as the second argument, whereas SetCanvas and InitializeAsync
                    // pass false.
                    ImageCanvas.InitializeImages(_aoiSizes, true);
                    // Markers can be dragged with the mouse only while the other paired cameras
                    // are hidden.
                    ImageCanvas.CanEditMarkersByMouse = !value;
                }

                if (_coordinatesMapper != null)
                {
                    // The mapper projects to the first paired camera only while the other cameras
                    // are hidden.
                    _coordinatesMapper.MapToFirstPairedCamera = !value;
                }

                // Each marker is reset to its last committed state, which discards uncommitted
                // edits before the view changes. Index i reads the cache entry that
                // InitializeMarkers added together with marker i.
                var allCaliperVms = CaliperLines.Cast<Caliper3dViewModel>().ToArray();
                for (int i = 0; i < allCaliperVms.Length; i++)
                {
                    allCaliperVms[i].SetFromDto(_lastValidCaliperLines[i]);
                }

                var allCoordinateSystemVms = CoordinateSystems.Cast<DetachableCoordinateSystemViewModel>().ToArray();
                for (int i = 0; i < allCoordinateSystemVms.Length; i++)
                {
                    allCoordinateSystemVms[i].SetFromDto(_lastValidCoordinateSystems[i]);
                }

                // The refresh is not awaited. WithLogger receives the log, the dialog service and
                // the update-failed message for any failure, including the exception thrown when
                // no canvas is set.
                RefreshShownImagesAsync().WithLogger(Log, _dialogService, CommonStrings.UpdateImagesFailed);
                // The grids themselves are unchanged. Raising the notification again when
                // returning to the first-camera view makes bindings re-read them.
                if (!_areOtherPairedCamerasShown)
                {
                    OnPropertyChanged(nameof(AlignmentGrids));
                }
            }
        }

        /// <summary>
        /// True iff attachment of markers to their original position must be locked.
        /// Useful for cases when possibility to resize the measured object must be kept.
        /// </summary>
        public bool IsAttachmentToOriginLocked
        {
            get => _isAttachmentToOriginLocked;
            set
            {
                if (_isAttachmentToOriginLocked == value)
                {
                    return;
                }

                _isAttachmentToOriginLocked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Image canvas view offered to the user.
        /// </summary>
        public IImageCanvasView ImageCanvas
        {
            get => _imageCanvas;
            private set
            {
                if (Equals(_imageCanvas, value))
                {
                    return;
                }

                _imageCanvas = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sets image canvas view offered to the user. 
        /// </summary>
        /// <param name="imageCanvas">Image canvas.</param>
        public virtual void SetCanvas(IImageCanvasView imageCanvas)
        {
            // The canvas may arrive before or after InitializeAsync. If the image sizes are
            // already known it is initialized here; otherwise InitializeAsync does it once they
            // are.
            ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));
            if (_aoiSizes != null)
            {
                ImageCanvas.InitializeImages(_aoiSizes, false);
            }
        }

        #endregion

        #region protected properties

        /// <summary>
        /// Mediator.
        /// </summary>
        protected IMediator Mediator { get; }

        /// <summary>
        /// Options factory.
        /// </summary>
        protected IComputationOptionsFactory OptionsFactory { get; }

        #endregion

        #region ICorrespondenceFinderOptionsOwner members

        /// <summary>
        /// Throws until InitializeAsync has created the mapper, and again after Cleanup.
        /// </summary>
        IDisplayCoordinatesMapperWithOptions3D ICorrespondenceFinderOptionsOwner.Mapper3D
        {
            get
            {
                _ = _coordinatesMapper ?? throw new InvalidOperationException("Mapper should be initialized.");
                return _coordinatesMapper;
            }
        }

        /// <summary>
        /// Yields every caliper, then every coordinate system, each group in pair order. The
        /// enumeration is lazy, so a marker of another type throws InvalidCastException only when
        /// it is reached.
        /// </summary>
        IEnumerable<ITemplatedMarkerViewModel> ICorrespondenceFinderOptionsOwner.GetAllProbes()
        {
            foreach (Caliper3dViewModel c in _caliperLines)
            {
                yield return c;
            }

            foreach (var cs in _coordinateSystems)
            {
                DetachableCoordinateSystemViewModel dc = (DetachableCoordinateSystemViewModel)cs;
                yield return dc;
            }
        }

        /// <summary>
        /// This class makes no changes to the options on update.
        /// </summary>
        void ICorrespondenceFinderOptionsOwner.CustomizeOptionsOnUpdate(CorrespondenceFinderOptionsDto optionsDto)
        {
        }

        /// <summary>
        /// Throws when SetCanvas has not yet supplied a canvas.
        /// </summary>
        void ICorrespondenceFinderOptionsOwner.RefreshCanvas()
        {
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            ImageCanvas.RefreshCanvas();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns validation error (or <c>null</c> if everything is OK).
        /// </summary>
        /// <returns>Validation error.</returns>
        public string GetValidationErrors()
        {
            // Markers are checked in pair order and only the first failure is returned, formatted
            // with its pair index. All calipers are checked before any coordinate system. For each
            // caliper the order is: mapping to 3D, then pixel length, then physical length. For
            // example, if caliper 1 has LengthPx 0 and coordinate system 0 cannot be mapped, the
            // caliper-length message for index 1 is returned.
            for (int i = 0; i < _caliperLines.Count; i++)
            {
                Caliper3dViewModel lm = (Caliper3dViewModel)_caliperLines[i];
                Line3D? dto = lm.TryCreateDto();
                PhysicalLengthViewModel lengthVm = CaliperLengths[i];

                if (!dto.HasValue)
                {
                    return string.Format(Strings.CaliperCannotBeMappedTo3D, i);
                }

                if (lm.LengthPx <= 0)
                {
                    return string.Format(Strings.CaliperLengthZero, i);
                }

                if (lengthVm.Value <= 0)
                {
                    return string.Format(Strings.CaliperLengthMustBePositive, i);
                }
            }

            for (int i = 0; i < _coordinateSystems.Count; i++)
            {
                DetachableCoordinateSystemViewModel csm = (DetachableCoordinateSystemViewModel)_coordinateSystems[i];
                DetachableCoordinateSystemDto dto = csm.TryCreateDto();

                if (dto == null)
                {
                    return string.Format(Strings.CoordSystemCannotBeMappedTo3D, i);
                }
            }

            // Null means no problem was found, which includes the case with no markers at all.
            return null;
        }

        /// <summary>
        /// Asyncronously initializes the view model.
        /// </summary>
        public async Task InitializeAsync()
        {
            // ConfigureAwait(true) resumes on the captured context, so the property notifications
            // and collection changes below run there.
            CalibrationSettingsDto calibSettings = await GetInitialCalibrationSettingsAsync().ConfigureAwait(true);
            _calibrationGridInfo = calibSettings.GridInfo;
            LengthUnitName = calibSettings.GridInfo.UnitName;
            AdjustedCalibrations = await GetAdjustedCalibrationsAsync().ConfigureAwait(true);
            // Reads the scale and average pixel size once per calibration, in pair order. From
            // here on this array, not the calibrations, is the source of these values.
            _initialScaleParameters = AdjustedCalibrations.Select(item => item.GetAndClearScaleFactorWithAvgPixelSize()).ToArray();

            var sceneInfos = await GetSelectedPairInfoAsync().ConfigureAwait(true);
            // Builds one pair per scene info from the first and second camera ids and their
            // non-trackable flags.
            var pairs = sceneInfos
                .Select(o => new StereoCameraPair(o.FirstCameraInfo.CameraId, o.SecondCameraInfo.CameraId, o.FirstCameraInfo.IsCameraNonTrackable, o.SecondCameraInfo.IsCameraNonTrackable))
                .ToList();

            // The accessor must exist before the AoI query below and before InitializeMarkers,
            // which calls GetImageAoIs.
            StereoCameraAccessor = CreateStereoCameraAccessor(pairs);

            // The same options feed both the options view model and the mapper created below.
            var factoryOptions = GetInitialCorrespondenceFinderOptions();
            CorrespondenceFinderOptions.UpdateFromDto(factoryOptions);

            if (CameraControlViewModel != null)
            {
                CameraControlViewModel.SetAvailableCameras(sceneInfos);

                // The thermal range control is shown if any scene info reports
                // IsCameraNonTrackable.
                CameraControlViewModel.IsThermalRangeAdjustmentVisible = sceneInfos.Any(info => info.IsCameraNonTrackable);
            }

            _aoiSizes = StereoCameraAccessor.GetImageAoIs(!AreOtherPairedCamerasShown)
                .Select(o => o.Size)
                .ToArray();
            // The canvas may not be set yet; SetCanvas initializes it later with these sizes.
            ImageCanvas?.InitializeImages(_aoiSizes, false);

            // The mapper is created last because the markers are positioned through it. Markers
            // are appended to the collections, so these are expected to be empty, as they are
            // after construction or Cleanup.
            _coordinatesMapper = await CreateCoordinatesMapperAsync(pairs, factoryOptions).ConfigureAwait(true);
            InitializeMarkers(_coordinatesMapper);
        }

        /// <summary>
        /// Shows given images in the camera view.
        /// </summary>
        public async Task RefreshShownImagesAsync()
        {
            // Requires a canvas from SetCanvas.
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            using RetainableList<CameraImageB> images = await GetCameraImagesAsync().ConfigureAwait(true);
            // A null list means there is nothing to show, and the canvas keeps its previous
            // images. The using declaration disposes the list when the method exits.
            if (images == null)
            {
                return;
            }

            // Images are passed to the canvas in the order returned by GetCameraImagesAsync.
            ImageCanvas.UpdateImages(
                images
                    .Select(img => img.Image)
                    .ToArray());
        }

        /// <summary>
        /// Initializes the change markers.
        /// </summary>
        /// <param name="coordinatesMapper">Coordinates mapper from 3D to camera coordinates.</param>
        /// <exception cref="InvalidOperationException">Creation of VMs has failed.</exception>
        private void InitializeMarkers(IDisplayCoordinatesMapper coordinatesMapper)
        {
            // These guards require InitializeAsync to have assigned both the calibrations and the
            // scale parameters, in matching numbers.
            if (AdjustedCalibrations == null)
            {
                throw new InvalidOperationException("Logic error - adjusted calibrations were not assigned.");
            }

            if (_initialScaleParameters == null)
            {
                throw new InvalidOperationException("Logic error - initial parameters were not assigned.");
            }

            if (AdjustedCalibrations.Count != _initialScaleParameters.Length)
            {
                throw new InvalidOperationException("Logic error - the number of scale parameters does not match.");
            }

            // For each pair i, a length, a caliper and a coordinate system are appended, so index
            // i matches across all the parallel collections.
            for (int i = 0; i < AdjustedCalibrations.Count; i++)
            {
                IComputedCalibration3D calibration = AdjustedCalibrations[i];
                Line3D initialLine = GetInitialCaliperLine(i);
                (Rectangle2I firstAoI, Rectangle2I secondAoI) = GetImageAoIs(i);
                // The stereo scale converts the initial 3D line length into the displayed physical
                // length. For example, a line of length 200 with scale 0.5 shows 100 in
                // LengthUnitName.
                double stereoScale = _initialScaleParameters[i].Scale;

                // Length names are "C" followed by the pair index, such as C0 or C1.
                PhysicalLengthViewModel lengthVm = new PhysicalLengthViewModel($@"C{i}", initialLine.Length * stereoScale, LengthUnitName);
                lengthVm.PropertyChanged += LengthVmOnPropertyChanged;
                _caliperLengths.Add(lengthVm);

                Caliper3dViewModel caliper3dVm = _caliper3dViewModelFactory.Create(initialLine, coordinatesMapper,
                    i,
                    templateSide: CorrespondenceFinderOptions.TemplateSide);
                // On failure the exception stops initialization. Entries already added for earlier
                // pairs, and the length for this pair, stay in their collections.
                if (!caliper3dVm.IsValid)
                {
                    throw new InvalidOperationException("An error occurred during the positioning of the caliper line in the camera.");
                }

                // The canvas label comes from the length view model, and LengthVmOnPropertyChanged
                // keeps it in step when the length changes.
                caliper3dVm.Name = lengthVm.GetCanvasString();
                // Calipers are hidden while the scale is locked.
                caliper3dVm.IsVisible = !IsScaleLocked;
                _caliperLines.Add(caliper3dVm);

                // The cache stores the positioned marker's own DTO, not initialLine, so later
                // commits compare against what the marker actually represents.
                Line3D referenceCaliperDto = caliper3dVm.TryCreateDto() ?? throw new InvalidOperationException("Reference DTO must be creatable.");
                _lastValidCaliperLines.Add(referenceCaliperDto);

                // Ratio of the 3D line length to its pixel length. For example, length 200 over
                // 400 px gives 0.5, which is passed with both AoIs to GetCoordinateSystem.
                double scale = initialLine.Length / caliper3dVm.LengthPx;

                // ReSharper disable once InconsistentNaming
                DetachableCoordinateSystemDto coordSystemDto =
                    calibration.GetCoordinateSystem(firstAoI, secondAoI, scale);

                DetachableCoordinateSystemViewModel coordinateSystem3dViewModel = _coordinateSystem3dViewModelFactory.Create(coordSystemDto.Pt0,
                    coordSystemDto.EndPtX, coordSystemDto.EndPtXy,
                    coordinatesMapper,
                    i,
                    templateSide: CorrespondenceFinderOptions.TemplateSide);
                if (!coordinateSystem3dViewModel.IsValid)
                {
                    throw new InvalidOperationException("An error occurred during the positioning of the coordinate system in the camera.");
                }

                // The coordinate system and its DTO are added together, keeping the view model and
                // cache lists the same length.
                _coordinateSystems.Add(coordinateSystem3dViewModel);
                _lastValidCoordinateSystems.Add(coordSystemDto);
            }
        }

        /// <summary>
        /// Commits the caliper line (caches it as the last valid state).
        /// </summary>
        /// <param name="lineMarkerViewModel">Line marker.</param>
        public void CommitCaliper(ILineMarkerViewModel lineMarkerViewModel)
        {
            if (lineMarkerViewModel == null)
            {
                throw new ArgumentNullException(nameof(lineMarkerViewModel));
            }

            // The caliper's list index doubles as the camera index required for both end points,
            // so caliper i is accepted only when both points lie inside image i.
            int probeIndex = _caliperLines.IndexOf(lineMarkerViewModel);
            Line3D? caliper = ((Caliper3dViewModel)lineMarkerViewModel).TryCreateDto();

            // If any check fails, the cache and the length stay unchanged, while the marker keeps
            // its edited position until the shown cameras are switched.
            if (IsCameraPointValid(lineMarkerViewModel.StartPoint, probeIndex) &&
                IsCameraPointValid(lineMarkerViewModel.EndPoint, probeIndex) &&
                caliper != null)
            {
                // The physical length keeps its ratio to the 3D length. For example, an old line
                // length of 200 with 100 entered gives a scale of 0.5; moving the line to length
                // 240 then sets the length to 120.
                double oldLength = _lastValidCaliperLines[probeIndex].Length;
                double scale = _caliperLengths[probeIndex].Value / oldLength;
                double newLength = caliper.Value.Length;

                _lastValidCaliperLines[probeIndex] = caliper.Value;
                _caliperLengths[probeIndex].Value = newLength * scale;
            }
        }

        /// <summary>
        /// Commits the coordinate system (caches it as the last valid state).
        /// </summary>
        /// <param name="coordinateSystemViewModel">Coordinate system to be committed.</param>
        public void CommitCoordinateSystem(IDetachableCoordinateSystemViewModel coordinateSystemViewModel)
        {
            if (coordinateSystemViewModel == null)
            {
                throw new ArgumentNullException(nameof(coordinateSystemViewModel));
            }

            var probeIndex = _coordinateSystems.IndexOf(coordinateSystemViewModel);
            var coordSysVm = (DetachableCoordinateSystemViewModel)coordinateSystemViewModel;
            var dto = coordSysVm.TryCreateDto();

            // The optional start points are checked only when present. Pt0, EndPtX and EndPtXy
            // must each lie inside the image whose index equals this coordinate system's list
            // index.
            if (IsCameraPointValid(coordSysVm.Pt0, probeIndex) &&
                (!coordSysVm.StartPtX.HasValue || IsCameraPointValid(coordSysVm.StartPtX, probeIndex)) &&
                IsCameraPointValid(coordSysVm.EndPtX, probeIndex) &&
                (!coordSysVm.StartPtXy.HasValue || IsCameraPointValid(coordSysVm.StartPtXy, probeIndex)) &&
                IsCameraPointValid(coordSysVm.EndPtXy, probeIndex) &&
                dto != null)
            {
                _lastValidCoordinateSystems[probeIndex] = dto;
            }
        }

        /// <summary>
        /// Gets calibration scaled according to measured physical lengths.
        /// </summary>
        public async Task<IReadOnlyList<IComputedCalibration3D>> GetScaledCalibrationAsync()
        {
            if (AdjustedCalibrations == null)
            {
                throw new InvalidOperationException("Logic error - adjusted calibrations were not assigned.");
            }

            if (_initialScaleParameters == null)
            {
                throw new InvalidOperationException("Logic error - initial parameters were not assigned.");
            }

            if (AdjustedCalibrations.Count != _initialScaleParameters.Length)
            {
                throw new InvalidOperationException("Logic error - the number of scale parameters does not match.");
            }

            if (_calibrationGridInfo == null)
            {
                throw new InvalidOperationException("Logic error - calibration grid info was not assigned.");
            }

            // ReSharper disable once InconsistentNaming
            ICompositeCalibrationJoinerService3D joiner = await Mediator
                .Send(new CreateCompositeCalibrationJoinerService3D(AdjustedCalibrations, _calibrationGridInfo))
                .ConfigureAwait(true);

            // One entry per pair, in the same order as AdjustedCalibrations, for the joiner.
            double[] scaleParameters = new double[AdjustedCalibrations.Count];
            double[] avgPixelSizeMm = new double[AdjustedCalibrations.Count];
            DetachableCoordinateSystemDto[] coordinateSystemDtos = new DetachableCoordinateSystemDto[AdjustedCalibrations.Count];

            for (int i = 0; i < AdjustedCalibrations.Count; i++)
            {
                Caliper3dViewModel caliperVm = (Caliper3dViewModel)_caliperLines[i];
                // Uses the marker's current DTO, not the last-valid cache, and throws if the
                // caliper cannot currently be mapped. GetValidationErrors reports that case first.
                Line3D referenceDto = caliperVm.TryCreateDto() ?? throw new InvalidOperationException("Reference DTO must be creatable.");
                double currentPhysicalLength = _caliperLengths[i].Value;
                // A locked scale reuses the initial values. Otherwise scale is physical length
                // over 3D length and pixel size is physical length over pixel length. For example,
                // 100 over 3D length 200 gives 0.5, and 100 over 400 px gives 0.25.
                scaleParameters[i] = IsScaleLocked ? _initialScaleParameters[i].Scale : currentPhysicalLength / referenceDto.Length;
                avgPixelSizeMm[i] = IsScaleLocked ? _initialScaleParameters[i].AvgPixelSize : currentPhysicalLength / caliperVm.LengthPx;

                DetachableCoordinateSystemViewModel coordinateSystemVm = (DetachableCoordinateSystemViewModel)_coordinateSystems[i];
                // Coordinate systems are also taken from the current markers rather than the
                // cache.
                coordinateSystemDtos[i] = coordinateSystemVm.TryCreateDto() ??
                                          throw new InvalidOperationException(
                                              "Logic error - unable to create a DTO for the coordinate system.");
            }

            // The joiner's adjusted calibrations are returned directly.
            return joiner.CreateAdjusted(scaleParameters, avgPixelSizeMm, coordinateSystemDtos);
        }

        /// <summary>
        /// Gets the stereo estimates used during the last mapping.
        /// </summary>
        /// <returns>Used stereo estimates.</returns>
        /// <exception cref="InvalidOperationException">Coordinates mapper is not initialized yet.</exception>
        public IReadOnlyList<IStereoEstimates> GetUsedStereoEstimates()
        {
            // Available only between InitializeAsync and Cleanup.
            if (_coordinatesMapper == null)
            {
                throw new InvalidOperationException("Logic error - coordinates mapper was not initialized yet.");
            }

            return _coordinatesMapper.GetStereoEstimates();
        }

        /// <summary>
        /// Cleans the resources.
        /// </summary>
        public virtual void Cleanup()
        {
            // Clears all the parallel collections together so their indexes cannot fall out of
            // step.
            _caliperLines.Clear();
            _coordinateSystems.Clear();
            _lastValidCaliperLines.Clear();
            _lastValidCoordinateSystems.Clear();
            // Event handlers on the lengths are removed before the list is cleared.
            ClearCaliperLengths();
            _aoiSizes = null;
            AdjustedCalibrations = null;
            _calibrationGridInfo = null;
            _coordinatesMapper = null;

            // The accessor is cleared before the flag reset below. The setter then returns right
            // after its notification, without recomputing sizes, restoring markers or refreshing
            // images.
            StereoCameraAccessor = null;

            // Ends with an empty size array, and the canvas is re-initialized with no images.
            _aoiSizes = Array.Empty<Size2I>();
            ImageCanvas?.InitializeImages(_aoiSizes, false);

            CameraControlViewModel?.Cleanup();

            AreOtherPairedCamerasShown = false;
            // Mouse editing is re-enabled here because the setter skips that step when the
            // accessor is null or the flag was already false.
            if (ImageCanvas != null)
            {
                ImageCanvas.CanEditMarkersByMouse = true;
            }

            IsAttachmentToOriginLocked = true;
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Returns ideal maximum epipolar error in pixels from the detected extreme points on the calibration board.
        /// </summary>
        /// <param name="poseDefinition">Camera pose definition step.</param>
        /// <returns>Ideal maximum epipolar error in pixels.</returns>
        /// <exception cref="InvalidOperationException">Adjusted calibrations are unavailable or they contain unavailable epipolar error.</exception>
        protected double GetIdealMaxEpipolarErrorPxFromCameraPoseStep(ICalibCameraPoseDefinitionVm poseDefinition)
        {
            // Both guards require InitializeAsync to have run.
            if (AdjustedCalibrations == null)
            {
                throw new InvalidOperationException("Logic error - GetAdjustedCalibrationsAsync() must be called (and assigned) first.");
            }

            if (StereoCameraAccessor == null)
            {
                throw new InvalidOperationException("Logic error - CreateStereoCameraAccessor() must be called (and assigned) first.");
            }

            // Starts at 0, so with no calibrations the result is 0.
            double maxEpipolarErrorPx = 0;
            for (int i = 0; i < AdjustedCalibrations.Count; i++)
            {
                IComputedCalibration3D calib = AdjustedCalibrations[i];
                if (!calib.MaxEpipolarErrorPx.HasValue)
                {
                    throw new InvalidOperationException("Logic error - epipolar error is not available in an adjusted calibration.");
                }

                // Maps pair i to a camera index through the accessor, passing true as the second
                // argument, and uses that camera's AoI.
                int cameraIndex = StereoCameraAccessor.GetCameraIndex(i, true);
                Rectangle2I aoi = StereoCameraAccessor.GetImageAoI(cameraIndex);
                var epipolarPoints = poseDefinition.GetDetectedExtremePoints(i);
                // Ratio of the AoI width to the horizontal pixel distance between the two detected
                // extreme points. For example, width 1000 with points at x 200 and 700 gives 2, so
                // an error of 0.4 contributes 0.8. The largest value over all pairs is returned.
                var calibPerPixelPhysicalLength = aoi.Width / Math.Abs(epipolarPoints.Item1.Pt0Px.X - epipolarPoints.Item2.Pt0Px.X);
                maxEpipolarErrorPx = Math.Max(maxEpipolarErrorPx, calib.MaxEpipolarErrorPx.Value * calibPerPixelPhysicalLength);
            }

            return maxEpipolarErrorPx;
        }

        /// <summary>
        /// Initializes the caliper vm-s.
        /// </summary>
        /// <returns>Initialized view models.</returns>
        protected ReadOnlyObservableCollection<ICaliper3dViewModel> InitializeCaliperVms()
        {
            // Returns a new collection holding the same caliper instances in pair order. Markers
            // added to or removed from _caliperLines later do not appear in it.
            var vms = new ObservableCollection<ICaliper3dViewModel>();
            for (int i = 0; i < _caliperLines.Count; i++)
            {
                Caliper3dViewModel vm = (Caliper3dViewModel)_caliperLines[i];
                PhysicalLengthViewModel lengthVm = CaliperLengths[i];

                vms.Add(vm);
            }

            return new ReadOnlyObservableCollection<ICaliper3dViewModel>(vms);
        }

        #region abstract methods & properties

        /// <summary>
        /// Asynchronously returns information about the selected camera pairs.
        /// </summary>
        /// <returns>
        /// Information about the selected camera pairs.
        /// </returns>
        public abstract Task<IReadOnlyList<StereoCameraInfoDto>> GetSelectedPairInfoAsync();

        /// <summary>
        /// True iff the scale is locked (for the purpose of showing or hiding lines and coordinate systems).
        /// </summary>
        public abstract bool IsScaleLocked { get; set; }

        /// <summary>
        /// How to create stereo camera accessor.
        /// </summary>
        /// <param name="pairs">Pairs used to create the accessor.</param>
        /// <returns>Stereo camera accessor.</returns>
        protected abstract IStereoCameraAccessor CreateStereoCameraAccessor(IReadOnlyList<StereoCameraPair> pairs);

        /// <summary>
        /// Asynchronously creates a coordinates mapper.
        /// </summary>
        /// <param name="pairs">Pairs (left+right) to be displayed in the UI.</param>
        /// <param name="correspondenceFinderOptionsDto">Correspondence finder options from owner.</param>
        /// <returns>Task to create mapper.</returns>
        protected abstract Task<IDisplayCoordinatesMapperWithOptions3D> CreateCoordinatesMapperAsync(IReadOnlyList<StereoCameraPair> pairs, CorrespondenceFinderOptionsDto correspondenceFinderOptionsDto);

        /// <summary>
        /// Asynchronously returns the initial calibration settings.
        /// </summary>
        /// <returns>Initial calibration settings.</returns>
        protected abstract Task<CalibrationSettingsDto> GetInitialCalibrationSettingsAsync();

        /// <summary>
        /// Asynchronously gets the adjusted calibrations.
        /// </summary>
        /// <returns>Task returning the adjusted calibrations.</returns>
        protected abstract Task<IReadOnlyList<IComputedCalibration3D>> GetAdjustedCalibrationsAsync();

        /// <summary>
        /// Returns initial correspondence finder options.
        /// </summary>
        /// <returns>Initial correspondence finder options.</returns>
        protected abstract CorrespondenceFinderOptionsDto GetInitialCorrespondenceFinderOptions();

        /// <summary>
        /// Returns initial caliper line.
        /// </summary>
        /// <param name="pairIndex">Index of the pair.</param>
        /// <returns>Initial caliper line.</returns>
        protected abstract Line3D GetInitialCaliperLine(int pairIndex);

        /// <summary>
        /// Asynchronously returns camera images.
        /// </summary>
        /// <returns>Camera images.</returns>
        protected abstract Task<RetainableList<CameraImageB>> GetCameraImagesAsync();

        /// <summary>
        /// Gets image AoI-s related to the given pair.
        /// </summary>
        /// <param name="pairIndex">Pair index (index of the pair in the composite calibration).</param>
        /// <returns>Tuple of two AoI-s.</returns>
        protected abstract (Rectangle2I FirstAoi, Rectangle2I SecondAoi) GetImageAoIs(int pairIndex);

        #endregion

        #endregion

        /// <summary>
        /// Clears caliper lengths with event handling in a safe way.
        /// </summary>
        private void ClearCaliperLengths()
        {
            // Handlers are removed before clearing, so each removed length stops referencing this
            // object through its event.
            foreach (PhysicalLengthViewModel lengthVm in _caliperLengths)
            {
                lengthVm.PropertyChanged -= LengthVmOnPropertyChanged;
            }

            _caliperLengths.Clear();
        }

        /// <summary>
        /// Tells whether the given camera point is within provided camera and its AoI.
        /// </summary>
        /// <param name="cameraPoint">Point to be checked.</param>
        /// <param name="intendedCameraIndex">Intended camera, points related to other paired cameras are invalid.</param>
        /// <returns>True if the point is valid in a camera, false otherwise.</returns>
        private bool IsCameraPointValid(CameraPointPx? cameraPoint, int intendedCameraIndex)
        {
            // Missing points are invalid, and so is any point while no image sizes are known.
            if (!cameraPoint.HasValue || _aoiSizes == null)
            {
                return false;
            }

            int cameraIndex = cameraPoint.Value.CameraIndex;
            var point = cameraPoint.Value.PointPx;
            // Bounds are half-open: for a width of 640, x = 639 passes and x = 640 fails, and the
            // same holds for height. A point from any other camera index is rejected.
            return cameraIndex == intendedCameraIndex &&
                   point.X >= 0 &&
                   point.X < _aoiSizes[cameraIndex].Width &&
                   point.Y >= 0 &&
                   point.Y < _aoiSizes[cameraIndex].Height;
        }

        private void LengthVmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on a length relabels its caliper, and a canvas is required to
            // redraw.
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            PhysicalLengthViewModel senderVm = (PhysicalLengthViewModel)sender;
            // The length's index selects the caliper at the same index, relying on the parallel
            // order set up in InitializeMarkers.
            var index = CaliperLengths.IndexOf(senderVm);
            ((Caliper3dViewModel)_caliperLines[index]).Name = senderVm.GetCanvasString();
            ImageCanvas.RefreshCanvas();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is given.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null reference.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Used when the image refresh fails after the shown cameras are switched.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CalibCompositeAdjustmentVmBase));
    }
}
