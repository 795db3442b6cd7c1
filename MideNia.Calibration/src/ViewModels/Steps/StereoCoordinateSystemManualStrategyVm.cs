/*
 * Drives a wizard step where the user places one coordinate-system marker per selected stereo
 * camera pair on live camera images and sees the resulting 3D calibrations recomputed.
 * InitializeAsync reads the earlier wizard steps, builds a camera accessor and a 2D-to-3D
 * coordinate mapper, creates the markers and the origin offsets between pairs, then computes a
 * first result. From then on, committing a marker or editing an offset rebuilds
 * ComputedCalibrations, and the working-distance and pixel-size texts, from the current markers.
 * _coordinateSystems and _lastValidCoordinateSystems are kept in step by index, so toggling the
 * secondary-camera view can rebuild every marker from its last accepted position. The canvas can
 * be attached before or after initialization, and Cleanup clears the state so the step can be
 * initialized again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Options;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MaterialDesignThemes.Wpf;
using MediatR;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;
using CommonStrings = MideNia.Common.Resources.Strings;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// ViewModel for manual 2D-to-3D stereo coordinate system positioning via preview.
/// </summary>
public class StereoCoordinateSystemManualStrategyVm : IStereoCoordinateSystemManualStrategyVm
{
   /// <summary>
   /// Receives failures from the image refresh that runs without being awaited when the camera view
   /// is toggled.
   /// </summary>
   private static readonly ILogger Log = LogManager.GetLogger(typeof(StereoCoordinateSystemManualStrategyVm));

   private readonly IDialogService _dialogService;
   private readonly IMediator _mediator;
   private readonly IComputationOptionsFactory _optionsFactory;
   private readonly IDetachableCoordinateSystemViewModelFactory _coordinateSystem3dViewModelFactory;
   private readonly IStereoCameraAccessorFactory _stereoCameraAccessorFactory;
   private readonly IStereoCoordinateSystemService _stereoCoordinateSystemService;
   private readonly IDebugImagesStorageService _visibleImagesStorageService;

   /// <summary>
   /// One entry per stereo pair after the first, each holding that pair's world origin offset
   /// relative to pair 0; empty for a single-pair setup.
   /// </summary>
   private readonly ObservableCollection<OriginOffsetViewModel> _csOriginOffsets = [];
   /// <summary>
   /// One marker per stereo pose, in pose order; RecomputeCalibration and IsCameraPointValid use
   /// the marker's position in this list as its pair index.
   /// </summary>
   private readonly ObservableCollection<IDetachableCoordinateSystemViewModel> _coordinateSystems = [];
   /// <summary>
   /// Holds the last accepted DTO at the same index as the marker in _coordinateSystems; it is
   /// replaced only when CommitCoordinateSystem passes validation.
   /// </summary>
   private readonly IList<DetachableCoordinateSystemDto> _lastValidCoordinateSystems = new List<DetachableCoordinateSystemDto>();

   /// <summary>
   /// Image sizes for the cameras currently shown, re-read whenever AreSecondaryCamerasShown
   /// changes; IsCameraPointValid indexes it by the coordinate-system index.
   /// </summary>
   private Size2I[]? _cameraImageSizes;

   /// <summary>
   /// Kept so that a canvas attached after InitializeAsync still gets the rotation chosen in the
   /// stereo pose step.
   /// </summary>
   private ImageCanvasRotationDto _initialCanvasRotation;

   private IDisplayCoordinatesMapperWithOptions3D? _coordinatesMapperRaw;
   private IReadOnlyList<StereoCameraInfoDto>? _selectedCameraPairs;

   private IStereoCameraAccessor? _stereoCameraAccessor;
   private IReadOnlyList<IComputedCalibration3D>? _stereoPoses;

   private bool _canvasHidden;

   private bool _areSecondaryCamerasShown;

   private bool _isSaveVisibleImagesRequested;
   private bool _activated;

   private IReadOnlyList<IComputedCalibration3D>? _computedCalibrations;
   private string? _workingDistancesInfo;
   private string? _pixelSizesInfo;
   private string? _lengthUnitName;

   /// <summary>
   /// A new (soft) constructor of this class.
   /// </summary>
   public StereoCoordinateSystemManualStrategyVm(IDialogService dialogService, IMediator mediator,
      IComputationOptionsFactory optionsFactory,
      IDetachableCoordinateSystemViewModelFactory coordinateSystem3dViewModelFactory,
      IStereoCameraAccessorFactory stereoCameraAccessorFactory,
      IStereoCoordinateSystemService stereoCoordinateSystemService,
      IDebugImagesStorageService visibleImagesStorageService)
   {
      _dialogService = dialogService;
      _mediator = mediator;
      _optionsFactory = optionsFactory;
      _coordinateSystem3dViewModelFactory = coordinateSystem3dViewModelFactory;
      _stereoCameraAccessorFactory = stereoCameraAccessorFactory;
      _stereoCoordinateSystemService = stereoCoordinateSystemService;
      _visibleImagesStorageService = visibleImagesStorageService;
      // Public read-only views wrap the private collections, so only this class can add or remove
      // items while the UI still gets change notifications.
      CsOriginOffsets = new(_csOriginOffsets);
      CoordinateSystems = new(_coordinateSystems);
      CorrespondenceFinderOptions = new(dialogService, optionsFactory);

      // Starts hidden if a dialog is already open, and then follows each notification's
      // AnyModalDialogOpen flag on the UI thread.
      IsCanvasHidden = dialogService.IsDialogOpen;
      Privenex.Infrastructure.EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(ntx =>
      {
         IsCanvasHidden = ntx.AnyModalDialogOpen;
      });
   }

   public bool IsCanvasHidden
   {
      get => _canvasHidden;
      private set
      {
         if (_canvasHidden == value)
            return;
         _canvasHidden = value;
         OnPropertyChanged();
      }
   }

   public bool ConfirmDiscard { get; } = true;

   public bool IsActivated
   {
      get => _activated;
      set
      {
         if (_activated == value)
            return;
         _activated = value;
         OnPropertyChanged();
      }
   }

   public Task OnActivateAsync() => Task.CompletedTask;
   
   public Task OnDeactivateAsync() => Task.CompletedTask;

   public string InstructionsHeaderText
      => Strings.AdjustImagesClearPicture + " " + Strings.OptPositionCoordSystemToAdjustOrigin;

   /// <summary>
   /// Shows a different icon when more than one stereo pair, and so more than one coordinate
   /// system, is being placed.
   /// </summary>
   public PackIconKind InstructionsIconKind => IsMultiCameraPairSetup
      ? PackIconKind.SortIncreasingOrder // more stereo pairs - multiple coord systems
      : PackIconKind.CameraOrientationVariant; // single stereo pair

   public bool AreSecondaryCamerasShown
   {
      get => _areSecondaryCamerasShown;
      set
      {
         if (_areSecondaryCamerasShown == value)
            return;
         _areSecondaryCamerasShown = value;
         OnPropertyChanged();

         // Marker dragging is turned off while the secondary cameras are shown and turned back on
         // when the view returns to the first cameras.
         if (ImageCanvas is not null)
            ImageCanvas.CanEditMarkersByMouse = !value;
         
         // Before InitializeAsync (and after Cleanup) the accessor is null, so only the flag, the
         // notification and the mouse-edit setting change.
         if (_stereoCameraAccessor is not null)
         {
            // 1. sizes must be changed before transforming the DTO
            _cameraImageSizes = _stereoCameraAccessor
               .GetImageAoIs(!AreSecondaryCamerasShown)
               .Select(o => o.Size).ToArray();
            ImageCanvas?.InitializeImages(_cameraImageSizes, true);
         
            // 2. update coordinates mapper options
            if (_coordinatesMapperRaw != null)
               _coordinatesMapperRaw.MapToFirstPairedCamera = !value;
         
            // 3. update input UI markers (must be after changing the sizes)
            var oldCoordSystems = _coordinateSystems.Cast<DetachableCoordinateSystemViewModel>().ToArray();
            // Assumes both lists have the same length and order; InitializeMarkers fills them
            // together, and each marker is reset to its last accepted DTO so it is placed
            // correctly for the new image sizes and mapping.
            for (var i = 0; i < oldCoordSystems.Length; i++)
            {
               oldCoordSystems[i].SetFromDto(_lastValidCoordinateSystems[i]);
            }
         
            // Not awaited; a failure goes through WithLogger with the update-failed message
            // instead of propagating to the setter's caller.
            RefreshShownImagesAsync().WithLogger(Log, _dialogService, CommonStrings.UpdateImagesFailed);
            // Raises the AlignmentGrids notification when returning to the first cameras, even
            // though the stored grids have not changed.
            if (!_areSecondaryCamerasShown)
               OnPropertyChanged(nameof(AlignmentGrids));
         }
      }
   }

   /// <inheritdoc />
   public ReadOnlyObservableCollection<OriginOffsetViewModel> CsOriginOffsets { get; }

   /// <inheritdoc/>
   public ReadOnlyObservableCollection<IDetachableCoordinateSystemViewModel> CoordinateSystems { get; }

   /// <inheritdoc/>
   public IReadOnlyList<IComputedCalibration3D>? ComputedCalibrations
   {
      get => _computedCalibrations;
      private set
      {
         // Each recompute assigns a new array, and arrays compare by reference here, so every
         // recompute raises the notification.
         if (Equals(_computedCalibrations, value))
            return;
         _computedCalibrations = value;
         OnPropertyChanged();
      }
   }

   /// <inheritdoc />
   public CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }

   /// <inheritdoc/>
   public string? WorkingDistancesInfo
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

   /// <inheritdoc/>
   public string? PixelSizesInfo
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

   /// <inheritdoc />
   public string? LengthUnitName
   {
      get => _lengthUnitName;
      private set
      {
         if (string.Equals(_lengthUnitName, value, StringComparison.Ordinal))
            return;
         _lengthUnitName = value;
         OnPropertyChanged();
      }
   }

   /// <summary>
   /// Defaults to true, and Cleanup sets it back to true.
   /// </summary>
   private bool _lockTheOriginToNominal = true;

   public bool IsAttachmentToOriginLocked
   {
      get => _lockTheOriginToNominal;

      set
      {
         if (_lockTheOriginToNominal == value)
            return;
         _lockTheOriginToNominal = value;
         OnPropertyChanged();
      }
   }

   /// <summary>
   /// False before initialization and for a single pair; InitializeAsync raises its notification,
   /// and the icon's, once the pairs are known.
   /// </summary>
   public bool IsMultiCameraPairSetup => _selectedCameraPairs is not null && _selectedCameraPairs.Count > 1;

   /// <summary>
   /// Available only after InitializeAsync has received the mapper from the mediator; earlier
   /// access throws.
   /// </summary>
   IDisplayCoordinatesMapperWithOptions3D ICorrespondenceFinderOptionsOwner.Mapper3D =>
      _coordinatesMapperRaw ?? throw new InvalidOperationException("Mapper should be initialized.");

   /// <summary>
   /// Exposes the coordinate-system markers as probes; each marker must implement the probe
   /// interface or the cast throws while the sequence is enumerated.
   /// </summary>
   IEnumerable<MideNia.Common.Canvas.ViewModels.Probes.Common.ITemplatedMarkerViewModel> ICorrespondenceFinderOptionsOwner.GetAllProbes()
      => _coordinateSystems.Cast<MideNia.Common.Canvas.ViewModels.Probes.Common.ITemplatedMarkerViewModel>();
   
   void ICorrespondenceFinderOptionsOwner.CustomizeOptionsOnUpdate(CorrespondenceFinderOptionsDto optionsDto)
   {
   }

   void ICorrespondenceFinderOptionsOwner.RefreshCanvas() =>
      (ImageCanvas ?? throw new InvalidOperationException("Logic error - image canvas must be initialized.")).RefreshCanvas();

   private IReadOnlyList<Rectangle2I>? _alignmentGrids;

   public IReadOnlyList<Rectangle2I>? AlignmentGrids
   {
      get => _alignmentGrids;
      set
      {
         if (Equals(_alignmentGrids, value))
            return;
         _alignmentGrids = value;
         OnPropertyChanged();
      }
   }

   private IImageCanvasView? _imageCanvas;

   /// <inheritdoc />
   public IImageCanvasView? ImageCanvas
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
   /// Only sets a flag; the next RefreshShownImagesAsync saves the images it shows, then clears the
   /// flag.
   /// </summary>
   public void RequestSaveVisibleImages() => _isSaveVisibleImagesRequested = true;

   /// <inheritdoc />
   public void SetCanvas(IImageCanvasView imageCanvas)
   {
      // Works in either order relative to InitializeAsync: if sizes are already known the images
      // are set up here, otherwise InitializeAsync does it once the canvas exists.
      ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));
      ImageCanvas.CanEditMarkersByMouse = !AreSecondaryCamerasShown;
      ImageCanvas.CanvasRotation = _initialCanvasRotation;
      if (_cameraImageSizes is not null)
         ImageCanvas.InitializeImages(_cameraImageSizes);
   }

   /// <inheritdoc/>
   public async Task InitializeAsync(SharedStereoCalibrationWizardData sharedData)
   {
      // Both earlier wizard steps must exist; the selected pairs and stereo poses are also checked
      // below, since every later method depends on them.
      if (sharedData.CameraSelectionStep is null)
         throw new ArgumentNullException(nameof(sharedData.CameraSelectionStep));
      if (sharedData.StereoPoseStep is null)
         throw new ArgumentNullException(nameof(sharedData.StereoPoseStep));

      LengthUnitName = sharedData.UnitName;

      _selectedCameraPairs = sharedData.CameraSelectionStep.SelectedPairInfo;
      if (_selectedCameraPairs is null)
         throw new InvalidOperationException("Cameras must be selected.");
      OnPropertyChanged(nameof(IsMultiCameraPairSetup));
      OnPropertyChanged(nameof(InstructionsIconKind));
      
      var cameraIdPairs = _selectedCameraPairs.Select(o =>
         new StereoCameraPair(o.FirstCameraInfo.CameraId, o.SecondCameraInfo.CameraId)).ToList();
      _stereoCameraAccessor = _stereoCameraAccessorFactory.Create(cameraIdPairs);

      // Reuses the options from the stereo pose step when it has them, otherwise the factory
      // defaults; the same DTO is passed to the mapper query below.
      var options = sharedData.StereoPoseStep.CorrespondenceFinderOptions is not null
         ? sharedData.StereoPoseStep.CorrespondenceFinderOptions.CreateDto()
         : _optionsFactory.CreateCorrespondenceFinderDefault();
      CorrespondenceFinderOptions.UpdateFromDto(options);

      _cameraImageSizes = _stereoCameraAccessor
         .GetImageAoIs(!AreSecondaryCamerasShown)
         .Select(o => o.Size).ToArray();
      ImageCanvas?.InitializeImages(_cameraImageSizes);
      _initialCanvasRotation = sharedData.StereoPoseStep.CanvasRotation;
      if (ImageCanvas is not null)
         ImageCanvas.CanvasRotation = _initialCanvasRotation;

      // Rejects a missing list as well as any null entry, because InitializeMarkers and
      // RecomputeCalibration use every pose by index.
      if (sharedData.StereoPoseStep.ComputedStereoPoses is not { } stereoPoses
          || stereoPoses.Any(item => item is null))
         throw new InvalidOperationException("Stereo poses must be calibrated.");
      _stereoPoses = stereoPoses;

      // 1. initialize coordinate mapper
      var stereoEstimates = sharedData.StereoPoseStep.GetStereoEstimates();
      var mapperQuery = new GetCoordinatesMapper3dForComputedCalibrations(
         stereoPoses, cameraIdPairs, options, stereoEstimates, 
         // must be corrected later after showing
         true);
      // ConfigureAwait(true) keeps the rest of the method on the UI thread, which is needed
      // because it changes bound collections.
      _coordinatesMapperRaw = await _mediator.Send(mapperQuery).ConfigureAwait(true);
      
      // Offset for pair i is the sum of the first-camera widths of pairs 0 to i-1; for widths
      // 2048, 2448 and 1920 this gives 2048 for Cam1 and 4496 for Cam2, and pair 0 has no entry.
      for (var i = 1; i < _selectedCameraPairs.Count; i++)
      {
         var originOffset = 0.0;
         for (var j = 0; j < i; j++)
            originOffset += _selectedCameraPairs[j].FirstCameraInfo.MaxResolutionPx.Width;
         var item = new OriginOffsetViewModel(string.Format("Cam0 → Cam{0}", i), originOffset);
         // Editing the X or Y offset triggers a recompute through OriginOffsetOnPropertyChanged;
         // Cleanup removes this handler.
         item.PropertyChanged += OriginOffsetOnPropertyChanged;
         _csOriginOffsets.Add(item);
      }
        
      // 2. initialize markers and calib groups, recompute data
      InitializeMarkers();
      RecomputeCalibration();
   }

   /// <inheritdoc />
   public async Task CommitAsync()
   {
      // called when going next to the Summary step
      // If some offsets are not modified, warn the user. In this feature, it is
      // not critical because the default values are correct. Anyway, it is worth notifying the user.  
      if (_csOriginOffsets.Any(item => !item.IsModified))
         await _dialogService.ShowInfo(CommonStrings.Warning, Strings.OriginOffsetNotModified).ConfigureAwait(true);
   }

   /// <summary>
   /// Creates one marker per stereo pose from the pose's own coordinate system within that pair's
   /// image areas, and stores that DTO as the first accepted state.
   /// </summary>
   private void InitializeMarkers()
   {
      // must be called before accessing the view models of the markers:
      if (_coordinatesMapperRaw == null)
         throw new ArgumentNullException(nameof(_coordinatesMapperRaw));
      if (_stereoPoses == null)
         throw new ArgumentNullException(nameof(_stereoPoses));
      if (_stereoCameraAccessor == null)
         throw new ArgumentNullException(nameof(_stereoCameraAccessor));
      
      for (var stereoIndex = 0; stereoIndex < _stereoPoses.Count; stereoIndex++)
      {
         var stereoPose = _stereoPoses[stereoIndex];
         var (firstImageAoi, secondImageAoi) = CalibrationUtils.GetImageSizes(_stereoCameraAccessor, stereoIndex); 
         var coordinateSystemDto = stereoPose.GetCoordinateSystem(
            firstImageAoi, secondImageAoi, true, 0);
         
         // initialize markers
         var markerVm = _coordinateSystem3dViewModelFactory.Create(
            coordinateSystemDto.Pt0, coordinateSystemDto.EndPtX, coordinateSystemDto.EndPtXy,
            _coordinatesMapperRaw, stereoIndex, CorrespondenceFinderOptions.TemplateSide);
         
         // Throws if a factory-created marker reports itself invalid, which aborts InitializeAsync
         // with the lists filled only up to that pose.
         if (!markerVm.IsValid)
            throw new InvalidOperationException("An error occurred during the positioning of the coordinate system in the camera.");
         _coordinateSystems.Add(markerVm);
         _lastValidCoordinateSystems.Add(coordinateSystemDto);   
      }

   }

   public void CommitCoordinateSystem(IDetachableCoordinateSystemViewModel coordinateSystemViewModel)
   {
      if (coordinateSystemViewModel is null)
         throw new ArgumentNullException(nameof(coordinateSystemViewModel));
      
      // 1. map from the overlay to a pair
      var coordIndex = _coordinateSystems.IndexOf(coordinateSystemViewModel);
      // The cast assumes every marker is the concrete type produced by the factory; another
      // implementation would throw InvalidCastException.
      var viewModelCore = (DetachableCoordinateSystemViewModel)coordinateSystemViewModel;
      var coordinateSystemDto = viewModelCore.TryCreateDto(); 
      
      // 2. set and validate points
      if (IsCameraPointValid(viewModelCore.Pt0, coordIndex)
         && (!viewModelCore.StartPtX.HasValue || IsCameraPointValid(viewModelCore.StartPtX, coordIndex))
         && IsCameraPointValid(viewModelCore.EndPtX, coordIndex)
         && (!viewModelCore.StartPtXy.HasValue || IsCameraPointValid(viewModelCore.StartPtXy, coordIndex))
         && IsCameraPointValid(viewModelCore.EndPtXy, coordIndex)
         && coordinateSystemDto is not null)
      {
         // Only a fully valid marker replaces the stored DTO and triggers a recompute; otherwise
         // the previous accepted state and calibration stay in place.
         _lastValidCoordinateSystems[coordIndex] = coordinateSystemDto;
         RecomputeCalibration();
      }
   }

   /// <summary>
   /// Returns false for a missing point or unknown sizes. For a 1920 x 1080 image, (1919, 1079)
   /// passes while (1920, 10) fails, because the upper bounds are exclusive.
   /// </summary>
   private bool IsCameraPointValid(CameraPointPx? cameraPoint, int intendedCameraIndex)
   {
      if (!cameraPoint.HasValue || _cameraImageSizes == null)
         return false;
      var pairIndex = cameraPoint.Value.CameraIndex;
      var pt = cameraPoint.Value.PointPx;
      return pairIndex == intendedCameraIndex
             && pt.X >= 0 && pt.X < _cameraImageSizes[pairIndex].Width
             && pt.Y >= 0 && pt.Y < _cameraImageSizes[pairIndex].Height;
   }
   
   /// <summary>
   /// Returns the first marker, by index, that cannot be turned into a DTO, then a message if no
   /// calibration exists yet; null means the step is valid.
   /// </summary>
   public string? GetValidationErrors()
   {
      for (var i = 0; i < _coordinateSystems.Count; i++)
      {
         var viewModelCore = (DetachableCoordinateSystemViewModel)_coordinateSystems[i];
         var coordinateSystemDto = viewModelCore.TryCreateDto();
         if (coordinateSystemDto == null)
            return string.Format(Strings.CoordSystemCannotBeMappedTo3D, i);
      }

      return ComputedCalibrations is null
         ? Strings.CalibrationNotComputed
         : null;
   }

   public async Task RefreshShownImagesAsync()
   {
      if (ImageCanvas == null)
         throw new ArgumentNullException(nameof(ImageCanvas));
      if (_stereoCameraAccessor is null)
         throw new ArgumentNullException(nameof(_stereoCameraAccessor));
      
      // Loads the first cameras or the secondary ones, depending on the current view, matching the
      // sizes set in _cameraImageSizes.
      var cameraIds = _stereoCameraAccessor.GetCameraIds(!AreSecondaryCamerasShown).ToArray();
        
      var imageQuery = new GetLastCameraImages(true, cameraIds);
      // The returned image set is disposed when the method exits, after both the canvas update and
      // the optional save have used it.
      using var images = await _mediator.Send(imageQuery).ConfigureAwait(true);
      // A null result leaves the canvas showing its previous images and keeps any pending save
      // request.
      if (images == null)
         return;
      var imageBs = images.Select(img => img.Image).ToArray();
      
      ImageCanvas.UpdateImages(imageBs);
      
      // save the same images that are shown, if requested
      if (_isSaveVisibleImagesRequested)
      {
         // Cleared before the save is awaited, so one request saves exactly one set of shown
         // images even if another refresh starts meanwhile.
         _isSaveVisibleImagesRequested = false;
         await _visibleImagesStorageService.SaveImagesAsync(imageBs);
      }
   }
   
   /// <summary>
   /// Releases internal resources.
   /// </summary>
   public void Cleanup()
   {
      // Detaches the offset handlers before clearing, so the cleared items no longer trigger
      // RecomputeCalibration.
      foreach (var markerVm in _csOriginOffsets)
         markerVm.PropertyChanged -= OriginOffsetOnPropertyChanged;
      _csOriginOffsets.Clear();
      _coordinateSystems.Clear();
      _lastValidCoordinateSystems.Clear();

      _coordinatesMapperRaw = null;
      _selectedCameraPairs = null;
      _stereoCameraAccessor = null;
      _stereoPoses = null;

      ComputedCalibrations = null;
      WorkingDistancesInfo = null;
      PixelSizesInfo = null;
      _initialCanvasRotation = ImageCanvasRotationDto.None;
      _cameraImageSizes = null;
      ImageCanvas?.InitializeImages(Array.Empty<Size2I>());
      ImageCanvas?.ResetToolbarToDefault();
      // Runs after the accessor is nulled, so the setter skips the image reload and marker reset
      // and only restores mouse editing and raises its notification.
      AreSecondaryCamerasShown = false;
      
      IsAttachmentToOriginLocked = true;
   }

   /// <summary>
   /// Recomputes the stereo calibration from the user-defined coordinate systems.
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
      
      // coordinate system defined in the raw coordinates.
      var calibsWithCs = new IComputedCalibration3D[_stereoPoses.Count];
      for (var i = 0; i < calibsWithCs.Length; i++)
      {
         var csDto = ((DetachableCoordinateSystemViewModel)_coordinateSystems[i]).TryCreateDto()
                     ?? throw new InvalidOperationException("Logic error - unable to create a DTO for the coordinate system.");
         calibsWithCs[i] = _stereoPoses[i].CloneWithRawCoordinateSystem(csDto);
      }
      
      // With several pairs, pair 0 gets a zero offset and pair id gets _csOriginOffsets[id - 1];
      // for three pairs the list is [Zero, offset 0, offset 1]. A single pair skips the layout
      // step.
      if (IsMultiCameraPairSetup)
      {
         // default, empty offset of the global origin
         var worldOriginOffsets = _selectedCameraPairs
            .Select((item, id) => id > 0 ? _csOriginOffsets[id - 1].WorldOrigin : Point2D.Zero)
            .ToList();
         _stereoCoordinateSystemService.ConfigureLayout(calibsWithCs, _selectedCameraPairs, worldOriginOffsets);
      }
      
      WorkingDistancesInfo = CalibrationUtils.GetWorkingDistancesInfo(calibsWithCs, LengthUnitName);
      PixelSizesInfo = CalibrationUtils.GetPixelSizeInfo(calibsWithCs, _stereoCameraAccessor, LengthUnitName);
      // Assigned last, so listeners to ComputedCalibrations already see the updated distance and
      // pixel-size texts.
      ComputedCalibrations = calibsWithCs;
   }

   private void OriginOffsetOnPropertyChanged(object? sender, PropertyChangedEventArgs? e)
   {
      // Other property changes on an offset, such as its modified state, do not trigger a
      // recompute.
      if (e?.PropertyName == nameof(OriginOffsetViewModel.OffsetX)
          || e?.PropertyName == nameof(OriginOffsetViewModel.OffsetY))
      {
         RecomputeCalibration();
      }
   }

   #region INotifyPropertyChanged

   public event EventHandler<string?>? ErrorsChanged;

   public event PropertyChangedEventHandler? PropertyChanged;

   /// <summary>
   /// The caller's member name is filled in when no name is passed, so property setters call this
   /// without arguments.
   /// </summary>
   private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
   {
      var ev = new PropertyChangedEventArgs(propertyName);
      PropertyChanged?.Invoke(this, ev);
   }

   #endregion
}
