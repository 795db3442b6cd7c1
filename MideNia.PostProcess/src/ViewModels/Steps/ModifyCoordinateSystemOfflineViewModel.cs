/*
 * Lets the user place one coordinate-system marker per stereo camera pair on recorded images and
 * turns those markers into 3D calibrations for later wizard steps. A full activation clears all
 * state and reads the poses from the stereo pose step. It asks the mediator for unit and
 * camera-pair info, builds the camera accessor and 3D mapper, then creates origin offsets, markers
 * and calibrations in that order. Markers and their last accepted DTOs are kept index-aligned by
 * pair id. Committing a marker, editing an offset or switching to secondary cameras re-reads that
 * state and recomputes or resets it.
 */
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;
using MideNia.Common.Wizard;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using GalriNor.Types.Wpf;
using MaterialDesignThemes.Wpf;
using MediatR;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.PostProcess.ViewModels.Steps
{
    /// <summary>
    /// Wizard page whose shared data is SharedModifyOffline3dCalibrationWizardData; the
    /// ICorrespondenceFinderOptionsOwner members are implemented explicitly below.
    /// </summary>
    public class ModifyCoordinateSystemOfflineViewModel
        : StepperWizardPageViewModel<SharedModifyOffline3dCalibrationWizardData>,
            IModifyCoordinateSystemOfflineViewModel
    {
        private bool _isCanvasHidden;
        protected override bool ConfirmDiscard => true;
        protected override bool IsResetAoiRequired => true;
        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

        /// <summary>
        /// Compass icon when more than one camera pair is selected, information icon otherwise.
        /// </summary>
        public MaterialDesignThemes.Wpf.PackIconKind InstructionsIconKind =>
            IsMultiCameraPairSetup ? PackIconKind.CompassOutline : PackIconKind.Information;

        /// <summary>
        /// One offset per pair after the first, so the entry at index i-1 belongs to pair i; the UI
        /// sees it only through CsOriginOffsets.
        /// </summary>
        private readonly ObservableCollection<OriginOffsetViewModel> _csOriginOffsets =
            new ObservableCollection<OriginOffsetViewModel>();

        /// <summary>
        /// One marker per stereo pose, at the same index as the pose's pair id;
        /// RecomputeCalibration and GetValidationErrors cast each entry to
        /// DetachableCoordinateSystemViewModel.
        /// </summary>
        private readonly ObservableCollection<IDetachableCoordinateSystemViewModel> _coordinateSystems =
            new ObservableCollection<IDetachableCoordinateSystemViewModel>();

        /// <summary>
        /// Parallel to _coordinateSystems: entry id holds the initial DTO or the last one accepted
        /// by CommitCoordinateSystem, and markers are reset from it when the camera view switches.
        /// </summary>
        private readonly IList<DetachableCoordinateSystemDto> _lastValidCoordinateSystems =
            new List<DetachableCoordinateSystemDto>();

        private readonly IDetachableCoordinateSystemViewModelFactory _coordinateSystem3dViewModelFactory;

        private readonly IOfflineStereoCameraAccessorFactory _stereoCameraAccessorFactory;
        private readonly IStereoCoordinateSystemService _stereoCoordinateSystemService;
        private bool _areSecondaryCamerasShown;
        /// <summary>
        /// Images waiting for a canvas; SetCanvas shows them once and disposes them, and Cleanup
        /// disposes them if no canvas came.
        /// </summary>
        private DisposableList<CameraImageB> _detectionImagesTmp;
        private bool _isAttachmentToOriginLocked = true;
        /// <summary>
        /// AoI sizes per camera index for the view now shown; IsCameraPointValid checks marker
        /// points against them.
        /// </summary>
        private Size2I[] _cameraImageSizes;
        private IDisplayCoordinatesMapperWithOptions3D _coordinatesMapperRaw;
        private IReadOnlyList<StereoCameraInfoDto> _selectedCameraPairs;
        private IOfflineStereoCameraAccessor _stereoCameraAccessor;
        private IReadOnlyList<IComputedCalibration3D> _stereoPoses;
        private IReadOnlyList<IComputedCalibration3D> _computedCalibrations;
        private string _workingDistancesInfo;
        private string _pixelSizesInfo;
        private string _unitName;
        private IImageCanvasView _imageCanvas;

        /// <summary>
        ///     Gets a value indicating whether the canvas shall be hidden - ImageCanvas must not overlap with other modals (e.g. MessageBox).
        /// </summary>
        public bool IsCanvasHidden
        {
            get => _isCanvasHidden;
            private set
            {
                if (_isCanvasHidden == value)
                    return;
                _isCanvasHidden = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The private collections are wrapped in read-only views so bound UI follows later Add and
        /// Clear calls without being able to change them.
        /// </summary>
        public ModifyCoordinateSystemOfflineViewModel(
            StepperWizardSharedDataLocator dataLocator,
            IDialogService dialogService,
            IMediator mediator,
            IComputationOptionsFactory optionsFactory,
            IDetachableCoordinateSystemViewModelFactory coordinateSystem3dViewModelFactory,
            IOfflineStereoCameraAccessorFactory stereoCameraAccessorFactory,
            IStereoCoordinateSystemService stereoCoordinateSystemService
        )
            : base(
                dataLocator,
                dialogService,
                mediator
            )
        {
            _coordinateSystem3dViewModelFactory = coordinateSystem3dViewModelFactory;
            _stereoCameraAccessorFactory = stereoCameraAccessorFactory;
            _stereoCoordinateSystemService = stereoCoordinateSystemService;
            CsOriginOffsets = new ReadOnlyObservableCollection<OriginOffsetViewModel>(_csOriginOffsets);
            CoordinateSystems = new ReadOnlyObservableCollection<IDetachableCoordinateSystemViewModel>(_coordinateSystems);
            CorrespondenceFinderOptions = new CorrespondenceFinderOptions(
                dialogService,
                optionsFactory
            );
            // Registers this step in the shared wizard data so other steps can reach it, and
            // starts with the canvas hidden if a dialog is already open.
            SharedData.CoordinateSystemStep = this;
            IsCanvasHidden = dialogService.IsDialogOpen;

            // subscribe for notifications from other viewmodels that some modal window is about to spawn - reposition ImageCanvas
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(OnPossibleAirspaceProblemNotification);
        }

        /// <summary>
        /// Requires the mapper, poses and accessor set by OnActivateAsync. For each pose it takes
        /// the pair's image sizes, derives the coordinate system and builds a marker from its
        /// origin and axis end points. The marker and DTO are appended together so both lists share
        /// pair ids. An invalid marker throws, and pairs handled before it stay in both lists.
        /// </summary>
        private void InitializeMarkers()
        {
            if (_coordinatesMapperRaw == null)
                throw new ArgumentNullException(nameof(_coordinatesMapperRaw));
            if (_stereoPoses == null)
                throw new ArgumentNullException(nameof(_stereoPoses));
            if (_stereoCameraAccessor == null)
                throw new ArgumentNullException(nameof(_stereoCameraAccessor));
            
            for (var pairId = 0; pairId < _stereoPoses.Count; pairId++)
            {
                var calibration = _stereoPoses[pairId];
                var (cameraSizePri, cameraSizeSec) = CalibrationUtils.GetImageSizes(_stereoCameraAccessor, pairId);
                var detachableCoordinateSystemDto = calibration.GetCoordinateSystem(
                    cameraSizePri,
                    cameraSizeSec,
                    true,
                    0
                );
                var coordinateSystem = _coordinateSystem3dViewModelFactory.Create(
                    detachableCoordinateSystemDto.Pt0,
                    detachableCoordinateSystemDto.EndPtX,
                    detachableCoordinateSystemDto.EndPtXy,
                    _coordinatesMapperRaw,
                    pairId,
                    CorrespondenceFinderOptions.TemplateSide
                );
                if (!coordinateSystem.IsValid)
                    throw new InvalidOperationException(
                        "An error occurred during the positioning of the coordinate system in the camera.");
                _coordinateSystems.Add(coordinateSystem);
                _lastValidCoordinateSystems.Add(detachableCoordinateSystemDto);
            }
        }

        /// <summary>
        /// The empty list means this step requests no camera ids of its own.
        /// </summary>
        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            return Task.FromResult<IReadOnlyList<string>>(
                new List<string>() // this is the preview step, we wish to display possibly changed data here; the actual, updated data will be passed to next steps
            );
        }

        /// <summary>
        /// Returns the first problem found, or null when the step is valid. Example: if marker 1
        /// cannot produce a DTO, the message is formatted with 1 and later markers are not checked.
        /// Calibrations are checked only after every marker passes.
        /// </summary>
        protected override string GetValidationErrors()
        {
            for (var id = 0; id < _coordinateSystems.Count; id++)
            {
                if (((DetachableCoordinateSystemViewModel) _coordinateSystems[id]).TryCreateDto() == null)
                {
                    return string.Format(Strings.CoordSystemCannotBeMappedTo3D, id);
                }
            }

            if (ComputedCalibrations == null)
                return Strings.CalibrationNotComputed;
                
            return null;
        }

        /// <summary>
        /// Mirrors the notification's dialog state into IsCanvasHidden so the canvas stays out of
        /// the way of modal windows.
        /// </summary>
        private void OnPossibleAirspaceProblemNotification(PossibleAirspaceProblemNotification ntx)
        {
            IsCanvasHidden = ntx.AnyModalDialogOpen;
        }

        /// <summary>
        /// The marker's position in _coordinateSystems is its pair id. Every required point and
        /// each optional start point that is set must lie on camera index id inside that camera's
        /// image. Any failure returns without a change, so the last accepted DTO and the
        /// calibrations stay as they were.
        /// </summary>
        public void CommitCoordinateSystem(IDetachableCoordinateSystemViewModel coordinateSystemViewModel)
        {
            if (coordinateSystemViewModel == null)
                throw new ArgumentNullException(nameof(coordinateSystemViewModel));
            
            var id = _coordinateSystems.IndexOf(coordinateSystemViewModel);
            DetachableCoordinateSystemViewModel target = (DetachableCoordinateSystemViewModel) coordinateSystemViewModel;
            
            // first, check the input data (to prevent partially valid input)
            var dto = target.TryCreateDto();
            if (!IsCameraPointValid(target.Pt0, id))
                return;
            if (target.StartPtX.HasValue && !IsCameraPointValid(target.StartPtX, id))
                return;
            if (!IsCameraPointValid(target.EndPtX, id))
                return;
            if (target.StartPtXy.HasValue && !IsCameraPointValid(target.StartPtXy, id))
                return;
            if (!IsCameraPointValid(target.EndPtXy, id))
                return;
            if (dto == null)
                return;

            // Stored before recomputing so a later view switch resets the marker to this accepted
            // state.
            _lastValidCoordinateSystems[id] = dto;
            RecomputeCalibration();
        }

        /// <summary>
        /// Throws before activation or after Cleanup, while no mapper exists.
        /// </summary>
        public IReadOnlyList<IStereoEstimates> GetStereoEstimates()
        {
            if (_coordinatesMapperRaw == null)
                throw new ArgumentNullException(nameof(_coordinatesMapperRaw));
            return _coordinatesMapperRaw.GetStereoEstimates();
        }

        /// <summary>
        /// The ranges are half-open. Example: with size 640x480 at index 1 and intended index 1,
        /// the point (639, 479) passes but (640, 10) fails. A missing point or missing sizes gives
        /// false.
        /// </summary>
        private bool IsCameraPointValid(CameraPointPx? cameraPoint, int intendedCameraIndex)
        {
            if (!cameraPoint.HasValue || _cameraImageSizes == null)
                return false;
            
            var cameraIndex = cameraPoint.Value.CameraIndex;
            var pointPx = cameraPoint.Value.PointPx;
            return cameraIndex == intendedCameraIndex
                   && pointPx.X >= 0 && pointPx.X < _cameraImageSizes[cameraIndex].Width
                   && pointPx.Y >= 0 && pointPx.Y < _cameraImageSizes[cameraIndex].Height;
        }

        /// <summary>
        /// Uses the same primary/secondary flag as GetImageAoIs, so images match the canvas sizes.
        /// The returned collection is disposed after its images are handed to the canvas, and a
        /// null result leaves the canvas unchanged.
        /// </summary>
        private void RefreshShownImages()
        {
            if (ImageCanvas == null)
                throw new ArgumentNullException(nameof(ImageCanvas));
            if (_stereoCameraAccessor == null)
                throw new ArgumentNullException(nameof(_stereoCameraAccessor));

            using (var images = _stereoCameraAccessor.GetImages(!AreSecondaryCamerasShown))
            {
                if (images != null)
                    ImageCanvas.UpdateImages(images.Select(img => img.Image).ToArray());
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the secondary cameras shall be presented to the user.
        /// </summary>
        public bool AreSecondaryCamerasShown
        {
            get => _areSecondaryCamerasShown;

            // The order of steps matters. Mouse editing is turned off while secondary cameras are
            // shown. Without an accessor (before activation or during Cleanup) the setter stops
            // after the notification. Otherwise it reloads sizes, re-initializes the canvas,
            // retargets the mapper, resets the markers and reloads the images.
            set
            {
                if (_areSecondaryCamerasShown == value)
                    return;

                _areSecondaryCamerasShown = value;
                OnPropertyChanged();

                if (ImageCanvas != null)
                    ImageCanvas.CanEditMarkersByMouse = !value;

                if (_stereoCameraAccessor == null)
                    return;

                // refresh sizes and aois
                this._cameraImageSizes = _stereoCameraAccessor.GetImageAoIs(!AreSecondaryCamerasShown)
                    .Select(o => o.Size).ToArray();
                this.ImageCanvas?.InitializeImages(this._cameraImageSizes, true);

                // update the original transformations
                if (_coordinatesMapperRaw != null)
                {
                    this._coordinatesMapperRaw.MapToFirstPairedCamera = !value;
                }

                // reset the coordinate systems
                var coordinateSystems = _coordinateSystems.Cast<DetachableCoordinateSystemViewModel>().ToArray();
                for (var id = 0; id < coordinateSystems.Length; id++)
                {
                    // Uses the index alignment with _lastValidCoordinateSystems, and drops any
                    // marker edit that was never committed.
                    coordinateSystems[id].SetFromDto(_lastValidCoordinateSystems[id]);
                }

                // reset the images
                RefreshShownImages();
            }
        }

        public ReadOnlyObservableCollection<OriginOffsetViewModel> CsOriginOffsets { get; }

        public ReadOnlyObservableCollection<IDetachableCoordinateSystemViewModel> CoordinateSystems { get; }

        /// <summary>
        /// Null before the first recompute and after Cleanup, which GetValidationErrors reports.
        /// Each recompute assigns a new array, so a change is raised every time.
        /// </summary>
        public IReadOnlyList<IComputedCalibration3D> ComputedCalibrations
        {
            get => _computedCalibrations;
            private set
            {
                if (Equals(_computedCalibrations, value))
                    return;

                _computedCalibrations = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Throws while the mapper has not been built by OnActivateAsync.
        /// </summary>
        Privenex.Application.Requests.Common.Services.IDisplayCoordinatesMapperWithOptions3D ICorrespondenceFinderOptionsOwner.Mapper3D =>
            _coordinatesMapperRaw ?? throw new InvalidOperationException("Mapper should be initialized.");

        public IStereoCameraAccessor StereoCameraAccessor => _stereoCameraAccessor;

        public CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }

        /// <summary>
        /// The info strings are compared ordinally so an identical text raises no notification;
        /// both are rebuilt on each recompute and cleared by Cleanup.
        /// </summary>
        public string WorkingDistancesInfo
        {
            get => _workingDistancesInfo;
            private set
            {
                if (string.Equals(_workingDistancesInfo, value, StringComparison.Ordinal))
                    return;
                _workingDistancesInfo = value;
                OnPropertyChanged();
            }
        }

        public string PixelSizesInfo
        {
            get => _pixelSizesInfo;
            private set
            {
                if (string.Equals(_pixelSizesInfo, value, StringComparison.Ordinal))
                    return;
                _pixelSizesInfo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// RecomputeCalibration throws while this is null, so it must be set from the mediator info
        /// before the first recompute.
        /// </summary>
        public string LengthUnitName
        {
            get => _unitName;
            private set
            {
                if (string.Equals(_unitName, value, StringComparison.Ordinal))
                    return;
                _unitName = value;
                OnPropertyChanged();
            }
        }

        public bool IsAttachmentToOriginLocked
        {
            get => _isAttachmentToOriginLocked;

            set
            {
                if (_isAttachmentToOriginLocked == value)
                    return;
                _isAttachmentToOriginLocked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only with two or more selected pairs; this enables origin offsets in
        /// RecomputeCalibration and picks the icon.
        /// </summary>
        public bool IsMultiCameraPairSetup =>
            _selectedCameraPairs != null && _selectedCameraPairs.Count > 1;

        /// <summary>
        /// Exposes every marker as a templated probe to the correspondence options; the cast runs
        /// lazily as the sequence is enumerated.
        /// </summary>
        IEnumerable<MideNia.Common.Canvas.ViewModels.Probes.Common.ITemplatedMarkerViewModel> ICorrespondenceFinderOptionsOwner.GetAllProbes()
        {
            return _coordinateSystems.Cast<MideNia.Common.Canvas.ViewModels.Probes.Common.ITemplatedMarkerViewModel>();
        }

        /// <summary>
        /// The options DTO is left as given.
        /// </summary>
        void ICorrespondenceFinderOptionsOwner.CustomizeOptionsOnUpdate(CorrespondenceFinderOptionsDto optionsDto)
        {
        }

        /// <summary>
        /// Throws when SetCanvas has not run yet.
        /// </summary>
        void ICorrespondenceFinderOptionsOwner.RefreshCanvas()
        {
            if (ImageCanvas == null)
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            ImageCanvas.RefreshCanvas();
        }

        public IImageCanvasView ImageCanvas
        {
            get => _imageCanvas;

            private set
            {
                if (Equals(_imageCanvas, value))
                    return;

                _imageCanvas = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Requires the stereo pose step and its canvas, and copies that canvas's rotation so both
        /// steps show the images the same way. Sizes are applied only if activation has already
        /// loaded them. Pending detection images are shown once and released.
        /// </summary>
        public void SetCanvas(IImageCanvasView imageCanvas)
        {
            if (SharedData.StereoPoseStep == null)
                throw new ArgumentNullException(nameof(SharedData.StereoPoseStep));
            if (SharedData.StereoPoseStep.ImageCanvas == null)
                throw new ArgumentNullException(nameof(IImageCanvasViewModel.ImageCanvas));

            ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));
            ImageCanvas.CanvasRotation = SharedData.StereoPoseStep.ImageCanvas.CanvasRotation;
            ImageCanvas.CanEditMarkersByMouse = !AreSecondaryCamerasShown;
            if (_cameraImageSizes != null)
                ImageCanvas.InitializeImages(_cameraImageSizes, false);

            if (_detectionImagesTmp != null)
            {
                ImageCanvas?.UpdateImages(_detectionImagesTmp.Select(img => img.Image).ToArray());
                _detectionImagesTmp.Dispose();
                _detectionImagesTmp = null;
            }
        }

        /// <summary>
        /// Handlers are detached before the offsets are cleared so that removed offset view models
        /// no longer trigger recomputes. Fields are cleared before AreSecondaryCamerasShown is
        /// reset, so the setter returns after its null accessor check and does not reposition
        /// markers or reload images.
        /// </summary>
        /// <summary>
        /// Entering the step takes the poses found in the stereo pose step and builds the accessor,
        /// the 3D mapper, the origin offsets and the coordinate-system markers for them.
        /// </summary>
        protected override async Task OnActivateAsync(bool initialize)
        {
            // Only the initializing activation rebuilds; other activations keep the current
            // markers and calibrations.
            if (!initialize)
                return;

            // Poses may have been detected again since the last visit, so the step starts afresh.
            Cleanup();
            // Throws the same exception whether the pose step or its computed poses are missing.
            _stereoPoses = SharedData.StereoPoseStep?.ComputedStereoPoses ?? throw new ArgumentNullException(nameof(SharedData.StereoPoseStep));
            // ConfigureAwait(true) resumes on the captured context, so the bound properties and
            // observable collections below are changed there.
            var info = await Mediator.Send(new GetOfflineCalibration3dInfo(SharedData.MethodName, SharedData.RecordName)).ConfigureAwait(true);
            LengthUnitName = info.UnitName;
            _selectedCameraPairs = info.CameraPairs;
            CorrespondenceFinderOptions.UpdateFromDto(SharedData.CorrespondenceFinderOptions);

            // Pairs keep the order of info.CameraPairs, and that index is the pair id used for
            // poses, markers and offsets.
            var pairs = info.CameraPairs.Select(o => new StereoCameraPair(o.FirstCameraInfo.CameraId, o.SecondCameraInfo.CameraId)).ToList();
            _stereoCameraAccessor = _stereoCameraAccessorFactory.Create(pairs, SharedData.AoIs, SharedData.MethodName, SharedData.RecordName, SharedData.FrameIndex);
            _coordinatesMapperRaw = await Mediator.Send(new GetCoordinatesMapper3dForComputedCalibrationsOffline(_stereoPoses, pairs,
                SharedData.CorrespondenceFinderOptions, SharedData.AoIs, SharedData.MethodName, SharedData.RecordName, SharedData.FrameIndex, null)).ConfigureAwait(true);
            // Cleanup has just reset AreSecondaryCamerasShown to false, so primary-camera sizes
            // (true) match the current view.
            _cameraImageSizes = _stereoCameraAccessor.GetImageAoIs(true).Select(o => o.Size).ToArray();
            // The canvas may not exist yet; SetCanvas applies these sizes when it arrives.
            ImageCanvas?.InitializeImages(_cameraImageSizes);

            // Pair 0 is the reference; every further pair gets an offset from it.
            for (var i = 1; i < pairs.Count; i++)
            {
                // With three pairs this creates "C0 → C1" and "C0 → C2" at indexes 0 and 1, each
                // starting from 0.
                var offset = new OriginOffsetViewModel($"C0 → C{i}", 0);
                offset.PropertyChanged += OriginOffsetOnPropertyChanged;
                _csOriginOffsets.Add(offset);
            }

            // Markers need the mapper, poses and accessor set above, and the recompute needs the
            // markers and unit name, so these calls must come last.
            InitializeMarkers();
            RecomputeCalibration();
        }

        /// <summary>
        /// Nothing is done on leaving, and the commit flag is not used.
        /// </summary>
        protected override Task OnDeactivateAsync(bool commit) => Task.CompletedTask;

        /// <summary>
        /// Also called at the start of each full activation. Setting ComputedCalibrations and the
        /// info strings to null raises change notifications, so bound UI is cleared too.
        /// </summary>
        public override void Cleanup()
        {
            foreach (var offset in _csOriginOffsets)
                offset.PropertyChanged -= OriginOffsetOnPropertyChanged;
            _detectionImagesTmp?.Dispose();
            _detectionImagesTmp = null;
            _csOriginOffsets.Clear();
            _coordinateSystems.Clear();
            _lastValidCoordinateSystems.Clear();
            _coordinatesMapperRaw = null;
            _selectedCameraPairs = null;
            _stereoCameraAccessor = null;
            _stereoPoses = null;
            ComputedCalibrations = null;
            LengthUnitName = null;
            WorkingDistancesInfo = null;
            PixelSizesInfo = null;
            _cameraImageSizes = null;
            // An empty size array clears the canvas layout, while the canvas itself stays
            // attached.
            ImageCanvas?.InitializeImages(Array.Empty<Size2I>(), false);
            AreSecondaryCamerasShown = false;
            IsAttachmentToOriginLocked = true;
        }

        /// <summary>
        ///     Rebuilds <see cref="ComputedCalibrations"/> from the current coordinate-system markers.
        /// </summary>
        private void RecomputeCalibration()
        {
            if (_selectedCameraPairs == null)
                throw new ArgumentNullException(nameof(_selectedCameraPairs));
            if (_stereoPoses == null)
                throw new ArgumentNullException(nameof(_stereoPoses));
            if (_stereoCameraAccessor == null)
                throw new ArgumentNullException(nameof(_stereoCameraAccessor));
            if (LengthUnitName == null)
                throw new ArgumentNullException(nameof(LengthUnitName));
            
            var resultCalibrations = new IComputedCalibration3D[_stereoPoses.Count];
            for (var pairId = 0; pairId < resultCalibrations.Length; pairId++)
            {
                var dto = ((DetachableCoordinateSystemViewModel) _coordinateSystems[pairId]).TryCreateDto();
                if (dto == null)
                    throw new InvalidOperationException("Logic error - unable to create a DTO for the coordinate system.");
                resultCalibrations[pairId] = _stereoPoses[pairId].CloneWithRawCoordinateSystem(dto);
            }

            // A single pair gets no layout step and keeps the coordinate system from its own
            // marker.
            if (IsMultiCameraPairSetup)
            {
                var offsets = _selectedCameraPairs
                    .Select((item, id) => id > 0 ? _csOriginOffsets[id - 1].WorldOrigin : Point2D.Zero)
                    .ToList();
                _stereoCoordinateSystemService.ConfigureLayout(
                    resultCalibrations,
                    _selectedCameraPairs,
                    offsets
                );
            }

            WorkingDistancesInfo = CalibrationUtils.GetWorkingDistancesInfo(resultCalibrations, LengthUnitName);
            PixelSizesInfo = CalibrationUtils.GetPixelSizeInfo(resultCalibrations, _stereoCameraAccessor, LengthUnitName);
            ComputedCalibrations = resultCalibrations;
        }

        /// <summary>
        /// Only OffsetX and OffsetY changes trigger a recompute, which then reads the offset's
        /// WorldOrigin; other property changes are ignored.
        /// </summary>
        private void OriginOffsetOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OriginOffsetViewModel.OffsetX) ||
                e.PropertyName == nameof(OriginOffsetViewModel.OffsetY))
            {
                RecomputeCalibration();
            }
        }
    }
}
