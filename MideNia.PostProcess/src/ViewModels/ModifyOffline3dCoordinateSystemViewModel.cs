/*
 * Lets the user reposition the 3D coordinate system of each stereo camera pair of a recorded
 * offline measurement and, with several pairs, set the origin offset of each further pair, then
 * saves the recomputed calibrations. On navigation it loads the record's calibration info and
 * original calibrations, builds a camera accessor and a 3D coordinate mapper, and creates one
 * coordinate-system view model per calibration, plus a last-valid DTO at the same index.
 * Committing a coordinate system or changing an offset X or Y rebuilds every calibration from the
 * originals, so a recompute does not build on the previous result. Confirm saves the calibrations
 * and the mapper's stereo estimates, then reopens the method for post-processing; Cancel reopens
 * it without saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;
using MideNia.Common.Services;
using MideNia.Common.Workflow;
using MideNia.PostProcess.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MaterialDesignThemes.Wpf;
using Prism.Commands;
using Prism.Regions;
using Utils.Common;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.PostProcess.ViewModels;

/// <summary>
/// Acts as the owner that the correspondence finder options query for the 3D mapper, the probes and
/// canvas refreshes, and holds the canvas view that the view hands over through SetCanvas.
/// </summary>
public class ModifyOffline3dCoordinateSystemViewModel : IModifyOffline3dCoordinateSystemViewModel, ICorrespondenceFinderOptionsOwner, IImageCanvasViewModel, INavigationAware, INotifyPropertyChanged
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(ModifyOffline3dCoordinateSystemViewModel));

    private readonly IDialogService _dialogService;
    private readonly MediatR.IMediator _mediator;
    private readonly IUiWorkflowManager _uiWorkflowManager;
    private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;
    private readonly IDetachableCoordinateSystemViewModelFactory _coordinateSystem3dViewModelFactory;
    private readonly IOfflineStereoCameraAccessorFactory _stereoCameraAccessorFactory;
    private readonly IStereoCoordinateSystemService _stereoCoordinateSystemService;

    /// <summary>
    /// One entry per calibration after the first; entry k-1 holds the offset of pair k from pair 0.
    /// </summary>
    private readonly ObservableCollection<OriginOffsetViewModel> _csOriginOffsets = new();
    /// <summary>
    /// Index i matches _originalCalibrations[i] and _lastValidCoordinateSystems[i]; the code casts
    /// entries to DetachableCoordinateSystemViewModel, so the factory must produce that type.
    /// </summary>
    private readonly ObservableCollection<IDetachableCoordinateSystemViewModel> _coordinateSystems = new();
    /// <summary>
    /// Holds, per index, the last DTO that passed the point checks in CommitCoordinateSystem; it is
    /// used to reset the markers when the camera view is switched.
    /// </summary>
    private readonly IList<DetachableCoordinateSystemDto> _lastValidCoordinateSystems = new List<DetachableCoordinateSystemDto>();

    private string _methodName;
    private string _recordName;
    /// <summary>
    /// Stays 0 when the navigation parameter carries no distance.
    /// </summary>
    private double _distanceToMeasuringPlane;

    /// <summary>
    /// Pending images: when non-null at SetCanvas they are pushed to the canvas, then disposed and
    /// cleared, so they are used only once.
    /// </summary>
    private DisposableList<CameraImageB> _detectionImagesTmp;
    /// <summary>
    /// AoI sizes of the images currently shown, indexed by camera index; used to initialize the
    /// canvas and as the bounds in IsCameraPointValid.
    /// </summary>
    private Size2I[] _cameraImageSizes;
    private IDisplayCoordinatesMapperWithOptions3D _coordinatesMapper;
    /// <summary>
    /// Assigned after InitializeMarkers in OnNavigatedTo; until then IsMultiCameraPairSetup is
    /// false and RecomputeCalibration throws.
    /// </summary>
    private IReadOnlyList<StereoCameraInfoDto> _selectedCameraPairs;

    private IOfflineStereoCameraAccessor _stereoCameraAccessor;
    /// <summary>
    /// The originals are never replaced after loading; every recompute clones from them.
    /// </summary>
    private IReadOnlyList<IComputedCalibration3D> _originalCalibrations;
    /// <summary>
    /// What Confirm saves; it equals the originals until the first recompute.
    /// </summary>
    private IReadOnlyList<IComputedCalibration3D> _computedCalibrations;
    private bool _areSecondaryCamerasShown = false;

    private bool _isActivated;
    private bool _isCanvasHidden;
    private bool _isAttachmentToOriginLocked = true;
    private string _workingDistancesInfo;
    private string _pixelSizesInfo;
    private string _lengthUnitName;
    private string _errorMessage;
    private IImageCanvasView _imageCanvas;

    public ModifyOffline3dCoordinateSystemViewModel(
        IDialogService dialogService, MediatR.IMediator mediator, IUiWorkflowManager uiWorkflowManager, IApiCommandAvailabilityService apiCommandAvailabilityService,
        IComputationOptionsFactory optionsFactory, IDetachableCoordinateSystemViewModelFactory coordinateSystem3dViewModelFactory,
        IOfflineStereoCameraAccessorFactory stereoCameraAccessorFactory, IStereoCoordinateSystemService stereoCoordinateSystemService)
    {
        _dialogService = dialogService;
        _mediator = mediator;
        _uiWorkflowManager = uiWorkflowManager;
        _apiCommandAvailabilityService = apiCommandAvailabilityService;
        _coordinateSystem3dViewModelFactory = coordinateSystem3dViewModelFactory;
        _stereoCameraAccessorFactory = stereoCameraAccessorFactory;
        _stereoCoordinateSystemService = stereoCoordinateSystemService;

        CsOriginOffsets = new ReadOnlyObservableCollection<OriginOffsetViewModel>(_csOriginOffsets);
        CoordinateSystems = new ReadOnlyObservableCollection<IDetachableCoordinateSystemViewModel>(_coordinateSystems);
        CorrespondenceFinderOptions = new CorrespondenceFinderOptions(dialogService, optionsFactory);

        // Both commands are enabled only while the view is active; ObservesProperty re-queries
        // CanExecute each time IsActivated raises PropertyChanged.
        OkCommand = new DelegateCommand(() => OnConfirm().WithLogger(Log), () => IsActivated)
            .ObservesProperty(() => IsActivated);
        CancelCommand = new DelegateCommand(() => OnCancel().WithLogger(Log), () => IsActivated)
            .ObservesProperty(() => IsActivated);
    }

    /// <summary>
    /// True from OnNavigatedTo until OnNavigatedFrom; though private, it raises PropertyChanged so
    /// the observing commands update.
    /// </summary>
    private bool IsActivated
    {
        get => _isActivated;
        set
        {
            if (_isActivated == value)
                return;

            _isActivated = value;
            OnPropertyChanged();
        }
    }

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

    public PackIconKind InstructionsIconKind
    {
        get
        {
            // More than one camera pair selects the multi-destination icon.
            if (IsMultiCameraPairSetup)
            {
                return PackIconKind.MatrixSingleSourceMultipleDestination;
            }
            return PackIconKind.Matrix;
        }
    }

    public bool AreSecondaryCamerasShown
    {
        get => _areSecondaryCamerasShown;
        // Switching views keeps the flag even before navigation; the accessor-dependent work runs
        // only once an accessor exists.
        set
        {
            if (_areSecondaryCamerasShown == value)
                return;

            _areSecondaryCamerasShown = value;
            OnPropertyChanged();

            if (_stereoCameraAccessor != null)
            {
                // The accessor gets the inverse of the flag, so with secondary cameras hidden it
                // is asked with true, as in OnNavigatedTo.
                var imageAoIs = _stereoCameraAccessor.GetImageAoIs(!AreSecondaryCamerasShown);

                var imageAoIsSizes = imageAoIs.Select(o => o.Size).ToArray();
                _cameraImageSizes = imageAoIsSizes;

                if (ImageCanvas != null)
                {
                    // Markers can be dragged only in the primary view, and the mapper maps to the
                    // first paired camera only then.
                    ImageCanvas.CanEditMarkersByMouse = !value;
                    ImageCanvas.InitializeImages(_cameraImageSizes, true);
                }

                if (_coordinatesMapper != null)
                {
                    _coordinatesMapper.MapToFirstPairedCamera = !value;
                }

                // Every marker is reset to its last committed DTO, discarding uncommitted drags;
                // this needs _lastValidCoordinateSystems to hold at least as many entries as
                // _coordinateSystems, which InitializeMarkers fills together.
                var coordinateSystems = _coordinateSystems.Cast<DetachableCoordinateSystemViewModel>().ToArray();
                for (int i = 0; i < coordinateSystems.Length; i++)
                {
                    coordinateSystems[i].SetFromDto(_lastValidCoordinateSystems[i]);
                }

                RefreshShownImages();
            }
        }
    }

    /// <summary>
    /// Read-only views over the private collections, so only this class adds or removes entries.
    /// </summary>
    public ReadOnlyObservableCollection<OriginOffsetViewModel> CsOriginOffsets { get; }

    public ReadOnlyObservableCollection<IDetachableCoordinateSystemViewModel> CoordinateSystems { get; }

    public CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }

    public string WorkingDistancesInfo
    {
        get => _workingDistancesInfo;
        private set
        {
            if (String.Equals(_workingDistancesInfo, value, StringComparison.Ordinal))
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
            if (String.Equals(_pixelSizesInfo, value, StringComparison.Ordinal))
                return;

            _pixelSizesInfo = value;
            OnPropertyChanged();
        }
    }

    public string LengthUnitName
    {
        get => _lengthUnitName;
        private set
        {
            if (String.Equals(_lengthUnitName, value, StringComparison.Ordinal))
                return;

            _lengthUnitName = value;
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
    /// False before navigation has loaded the pairs and for a single pair; true for two or more.
    /// </summary>
    public bool IsMultiCameraPairSetup => _selectedCameraPairs != null && _selectedCameraPairs.Count > 1;

    /// <summary>
    /// An error message of only whitespace counts as no error.
    /// </summary>
    public bool HasErrors => !String.IsNullOrWhiteSpace(ErrorMessage);

    public string ErrorMessage
    {
        get => _errorMessage;
        private set
        {
            if (String.Equals(_errorMessage, value, StringComparison.Ordinal))
                return;

            _errorMessage = value;
            // HasErrors is derived from ErrorMessage, so both notifications are raised.
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged();
        }
    }

    public ICommand OkCommand { get; }

    public ICommand CancelCommand { get; }

    /// <summary>
    /// Throws if asked before OnNavigatedTo has created the mapper.
    /// </summary>
    IDisplayCoordinatesMapperWithOptions3D ICorrespondenceFinderOptionsOwner.Mapper3D =>
        _coordinatesMapper ?? throw new InvalidOperationException("Mapper should be initialized.");

    /// <summary>
    /// Every coordinate system is exposed as a probe, so each must implement
    /// ITemplatedMarkerViewModel.
    /// </summary>
    IEnumerable<ITemplatedMarkerViewModel> ICorrespondenceFinderOptionsOwner.GetAllProbes() => _coordinateSystems.Cast<ITemplatedMarkerViewModel>();

    /// <summary>
    /// Leaves the options as they are.
    /// </summary>
    void ICorrespondenceFinderOptionsOwner.CustomizeOptionsOnUpdate(CorrespondenceFinderOptionsDto optionsDto)
    {
    }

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
    /// The canvas may arrive before or after navigation: image sizes are applied only if already
    /// known, otherwise OnNavigatedTo applies them once the canvas exists.
    /// </summary>
    public void SetCanvas(IImageCanvasView imageCanvas)
    {
        ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));
        if (_cameraImageSizes != null)
            ImageCanvas.InitializeImages(_cameraImageSizes);

        if (_detectionImagesTmp != null)
        {
            ImageCanvas?.UpdateImages(_detectionImagesTmp.Select(img => img.Image).ToArray());
            _detectionImagesTmp.Dispose();
            _detectionImagesTmp = null;
        }
    }

    /// <summary>
    /// Order matters: the accessor and mapper must exist before InitializeMarkers, and offset
    /// handlers are attached last, after SetToManuallyCorrected, so no recompute runs before
    /// _selectedCameraPairs and the markers are ready.
    /// </summary>
    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        IsActivated = true;

        var parameter = navigationContext.Parameters.GetModifyOfflineCalibrationWizardParameters();

        _methodName = parameter.MethodName;
        _recordName = parameter.RecordName;

        // The scope is disposed when the method ends, after all awaits, so API commands stay
        // blocked through the whole load.
        using var _ = _apiCommandAvailabilityService.BlockApiCommandsScope();

        // The record's camera pairs come with its calibration info; the navigation parameter holds none.
        var info = await _mediator.Send(new GetOfflineCalibration3dInfo(_methodName, _recordName)).ConfigureAwait(true);

        // One pair per record camera pair, in record order, from the two camera ids.
        var stereoPairs = info.CameraPairs.Select(o => new StereoCameraPair(o.FirstCameraInfo.CameraId, o.SecondCameraInfo.CameraId)).ToList();

        _stereoCameraAccessor = _stereoCameraAccessorFactory.Create(stereoPairs, parameter.AoIs, _methodName, _recordName, parameter.FrameIndex);

        _distanceToMeasuringPlane = (double)(parameter.DistanceToMeasuringPlane ?? 0);

        _originalCalibrations = await _mediator.Send(new GetOfflineStereoCalibrationsForModification(_methodName, _recordName)).ConfigureAwait(true);
        LengthUnitName = info.UnitName;
        // Pair 0 is the reference; every further pair gets an offset from it.
        foreach (var originalCalibration in _originalCalibrations.Skip(1))
        {
            // The count before adding gives the label; with three calibrations this yields "C0 →
            // C1" and "C0 → C2", each created with 0.
            _csOriginOffsets.Add(new OriginOffsetViewModel($"C0 → C{_csOriginOffsets.Count + 1}", 0));
        }

        // Sizes are fetched with true, the same argument AreSecondaryCamerasShown passes while the
        // secondary view is hidden.
        _cameraImageSizes = _stereoCameraAccessor.GetImageAoIs(true).Select(o => o.Size).ToArray();
        // Without a canvas yet, SetCanvas applies the sizes later and these two settings are not
        // made here.
        if (ImageCanvas != null)
        {
            IsAttachmentToOriginLocked = false;

            ImageCanvas.InitializeImages(_cameraImageSizes);
            ImageCanvas.CanEditMarkersByMouse = true;
        }

        WorkingDistancesInfo = CalibrationUtils.GetWorkingDistancesInfo(_originalCalibrations, LengthUnitName);
        PixelSizesInfo = CalibrationUtils.GetPixelSizeInfo(_originalCalibrations, _stereoCameraAccessor, LengthUnitName);

        // The mapper is built from the original calibrations and the parameter's finder options,
        // AoIs, frame and stereo estimates.
        _coordinatesMapper = await _mediator.Send(new GetCoordinatesMapper3dForComputedCalibrationsOffline(_originalCalibrations, stereoPairs,
            parameter.CorrespondenceFinderOptions, parameter.AoIs, _methodName, _recordName, parameter.FrameIndex, parameter.StereoEstimates)).ConfigureAwait(true);

        InitializeMarkers();

        _selectedCameraPairs = info.CameraPairs;

        foreach (var originOffset in _csOriginOffsets)
        {
            originOffset.SetToManuallyCorrected();
            originOffset.PropertyChanged += OriginOffsetOnPropertyChanged;
        }

        // Until the first commit or offset change, Confirm saves the original calibrations
        // unchanged.
        _computedCalibrations = _originalCalibrations;
    }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    /// <summary>
    /// Handlers are detached so offsets from this visit do not keep recomputing. The collections
    /// are cleared, so a later navigation, which reuses this view model, builds them afresh at the
    /// same indices.
    /// </summary>
    public async void OnNavigatedFrom(NavigationContext navigationContext)
    {
        // Disables Ok and Cancel through the observed property.
        IsActivated = false;

        using var _ = _apiCommandAvailabilityService.BlockApiCommandsScope();

        foreach (var originOffset in _csOriginOffsets)
        {
            originOffset.PropertyChanged -= OriginOffsetOnPropertyChanged;
        }
        _csOriginOffsets.Clear();
        _coordinateSystems.Clear();
        _lastValidCoordinateSystems.Clear();
    }

    /// <summary>
    /// The loop index, named cameraId, is the calibration index and serves as the camera index for
    /// image sizes and the marker; a marker that cannot be positioned throws and ends the load.
    /// </summary>
    private void InitializeMarkers()
    {
        if (_coordinatesMapper == null)
            throw new ArgumentNullException(nameof(_coordinatesMapper));
        if (_originalCalibrations == null)
            throw new ArgumentNullException(nameof(_originalCalibrations));
        if (_stereoCameraAccessor == null)
            throw new ArgumentNullException(nameof(_stereoCameraAccessor));

        for (int cameraId = 0; cameraId < _originalCalibrations.Count; cameraId++)
        {
            var cs = _originalCalibrations[cameraId];

            var (imageAoI1, imageAoI2) = CalibrationUtils.GetImageSizes(_stereoCameraAccessor, cameraId);
            var coordSystemDto = cs.GetCoordinateSystem(imageAoI1, imageAoI2, false, _distanceToMeasuringPlane);
            var coordinateSystemViewModel = _coordinateSystem3dViewModelFactory.Create(coordSystemDto.Pt0, coordSystemDto.EndPtX, coordSystemDto.EndPtXy, _coordinatesMapper, cameraId, CorrespondenceFinderOptions.TemplateSide);

            if (coordinateSystemViewModel.IsValid == false)
                throw new InvalidOperationException("Logic error - the positioning of the coordinate system in the camera failed.");

            // Both lists are appended together so their indices stay aligned.
            _coordinateSystems.Add(coordinateSystemViewModel);
            _lastValidCoordinateSystems.Add(coordSystemDto);
        }
    }

    /// <summary>
    /// Argument checks run outside the try, so they surface as exceptions rather than as the
    /// save-failure dialog.
    /// </summary>
    private async Task OnConfirm()
    {
        if (_computedCalibrations == null)
            throw new ArgumentNullException(nameof(_computedCalibrations));
        if (_stereoCameraAccessor == null)
            throw new ArgumentNullException(nameof(_stereoCameraAccessor));
        if (_methodName == null)
            throw new ArgumentNullException(nameof(_methodName));
        if (_recordName == null)
            throw new ArgumentNullException(nameof(_recordName));

        // The first coordinate system that cannot be mapped to 3D is named by index in a warning,
        // and nothing is saved.
        for (int i = 0; i < _coordinateSystems.Count; i++)
        {
            DetachableCoordinateSystemDto dto = ((DetachableCoordinateSystemViewModel)_coordinateSystems[i]).TryCreateDto();
            if (dto == null)
            {
                await _dialogService.ShowInfo(Common.Resources.Strings.Warning, String.Format(Calibration.Resources.Strings.CoordSystemCannotBeMappedTo3D, i)).ConfigureAwait(true);
                return;
            }
        }

        if (_computedCalibrations == null)
        {
            await _dialogService.ShowInfo(Common.Resources.Strings.Warning, Calibration.Resources.Strings.CalibrationNotComputed).ConfigureAwait(true);
            return;
        }

        // Unmodified offsets only warn; saving continues after the dialog closes.
        if (_csOriginOffsets.Any(item => !item.IsModified))
            await _dialogService.ShowInfo(Common.Resources.Strings.Warning, Calibration.Resources.Strings.OriginOffsetNotModified).ConfigureAwait(true);

        try
        {
            // Calibrations are saved before the stereo estimates; a failure in either one, or in
            // reopening the method, shows the failure dialog and leaves the view open.
            var cmd1 = new SaveMethodOfflineCalibrations3D(_methodName, _recordName, _computedCalibrations);

            await _mediator.Send(cmd1).ConfigureAwait(true);

            var stereoEstimates = GetStereoEstimates();
            // Estimates are stored with the primary AoIs, whatever view is shown.
            var imageAoIs = _stereoCameraAccessor.GetImageAoIs(true);
            var cmd2 = new UpdateOfflineMethodStereoEstimates(_methodName, _recordName, stereoEstimates, imageAoIs, CorrespondenceFinderOptions.TemplateSide);

            await _mediator.Send(cmd2);

            await _uiWorkflowManager.OpenMethodForPostProcessAsync(_methodName, _recordName, true).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await Log.DialogTaskExceptionAsync(ex, _dialogService, Strings.SaveModifiedCalibrationFailed).ConfigureAwait(true);
        }
    }

    private async Task OnCancel()
    {
        if (_methodName == null)
            throw new ArgumentNullException(_methodName);
        if (_recordName == null)
            throw new ArgumentNullException(_recordName);

        await _uiWorkflowManager.OpenMethodForPostProcessAsync(_methodName, _recordName, true).ConfigureAwait(true);
    }

    private void OnPossibleAirspaceProblemNotification(PossibleAirspaceProblemNotification notification) => IsCanvasHidden = notification.AnyModalDialogOpen;

    /// <summary>
    /// Called when a marker is committed; the DTO is created first but stored only if every point
    /// lies on the camera at the marker's index and inside that camera's image.
    /// </summary>
    public void CommitCoordinateSystem(IDetachableCoordinateSystemViewModel coordinateSystemViewModel)
    {
        if (coordinateSystemViewModel == null)
            throw new ArgumentNullException(nameof(coordinateSystemViewModel));

        var index = _coordinateSystems.IndexOf(coordinateSystemViewModel);
        var ccs3d = (DetachableCoordinateSystemViewModel)coordinateSystemViewModel;

        var coordSystemDto = ccs3d.TryCreateDto();

        if (!IsCameraPointValid(ccs3d.Pt0, index)) return;
        // Start points are optional and checked only when present; end points and Pt0 are always
        // required.
        if (ccs3d.StartPtX.HasValue && !IsCameraPointValid(ccs3d.StartPtX, index)) return;
        if (!IsCameraPointValid(ccs3d.EndPtX, index)) return;
        if (ccs3d.StartPtXy.HasValue && !IsCameraPointValid(ccs3d.StartPtXy, index)) return;
        if (!IsCameraPointValid(ccs3d.EndPtXy, index)) return;
        // Any failed check returns silently, leaving the last valid DTO and the computed
        // calibrations unchanged.
        if (coordSystemDto == null) return;

        _lastValidCoordinateSystems[index] = coordSystemDto;

        RecomputeCalibration();
    }

    private IReadOnlyList<IStereoEstimates> GetStereoEstimates()
    {
        if (_coordinatesMapper == null)
            throw new ArgumentNullException(nameof(_coordinatesMapper));

        return _coordinatesMapper.GetStereoEstimates();
    }

    /// <summary>
    /// A point is valid only if it belongs to the intended camera and lies in [0, Width) × [0,
    /// Height); with a 1920×1200 image, (0, 0) passes but (1920, 10) fails. Missing sizes or a
    /// missing point give false.
    /// </summary>
    private bool IsCameraPointValid(CameraPointPx? cameraPoint, int intendedCameraIndex)
    {
        if (!cameraPoint.HasValue || _cameraImageSizes == null) return false;

        int cameraIndex = cameraPoint.Value.CameraIndex;
        Point2D graphItemPoint = cameraPoint.Value.PointPx;

        // Camera index equality is tested first, so the size lookup only runs with the intended
        // index.
        return cameraIndex == intendedCameraIndex &&
               graphItemPoint.X >= 0 && graphItemPoint.X < _cameraImageSizes[cameraIndex].Width &&
               graphItemPoint.Y >= 0 && graphItemPoint.Y < _cameraImageSizes[cameraIndex].Height;
    }

    /// <summary>
    /// Requires a canvas and an accessor; the fetched images are disposed when the using block
    /// ends, after being pushed to the canvas.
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
    /// Each call clones every original calibration with the marker's current DTO, not the last
    /// valid one, so offsets and markers combine without compounding earlier recomputes.
    /// </summary>
    private void RecomputeCalibration()
    {
        if (_selectedCameraPairs == null)
            throw new ArgumentNullException(nameof(_selectedCameraPairs));
        if (_originalCalibrations == null)
            throw new ArgumentNullException(nameof(_originalCalibrations));
        if (_stereoCameraAccessor == null)
            throw new ArgumentNullException(nameof(_stereoCameraAccessor));
        if (LengthUnitName == null)
            throw new ArgumentNullException(nameof(LengthUnitName));

        var resultCalibrations = new IComputedCalibration3D[_originalCalibrations.Count];

        for (int i = 0; i < resultCalibrations.Length; i++)
        {
            var dto = ((DetachableCoordinateSystemViewModel)_coordinateSystems[i]).TryCreateDto();
            // A marker that cannot produce a DTO, for instance during an offset change, throws and
            // leaves _computedCalibrations as it was, since that field is set only at the end.
            if (dto == null)
                throw new InvalidOperationException("Logic error - unable to create a DTO for the coordinate system.");

            resultCalibrations[i] = _originalCalibrations[i].CloneWithIncrementalCoordinateSystem(dto, _distanceToMeasuringPlane);
        }

        if (IsMultiCameraPairSetup)
        {
            // Pair 0 gets Point2D.Zero and pair k the WorldOrigin of offset k-1; with three pairs:
            // [Zero, offset[0], offset[1]].
            var translations = _selectedCameraPairs.Select((_, id) => id > 0 ? _csOriginOffsets[id - 1].WorldOrigin : Point2D.Zero).ToList();

            _stereoCoordinateSystemService.ConfigureLayout(resultCalibrations, _selectedCameraPairs, translations);
        }

        // The info texts are refreshed from the new calibrations so the view shows their working
        // distances and pixel sizes.
        WorkingDistancesInfo = CalibrationUtils.GetWorkingDistancesInfo(resultCalibrations, LengthUnitName);
        PixelSizesInfo = CalibrationUtils.GetPixelSizeInfo(resultCalibrations, _stereoCameraAccessor, LengthUnitName);

        _computedCalibrations = resultCalibrations;
    }

    private void OriginOffsetOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only offset X or Y changes trigger a recompute; other property changes are ignored.
        if (e.PropertyName is nameof(OriginOffsetViewModel.OffsetX) or nameof(OriginOffsetViewModel.OffsetY))
        {
            RecomputeCalibration();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling property's name when none is passed.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new(propertyName));
}
