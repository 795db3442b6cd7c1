/*
 * Lets the user place one calibration marker per selected camera, either a two-axis coordinate
 * system or a four-corner perspective rectangle, and turns the marker positions, physical sizes
 * and per-camera origin offsets into 2D calibrations through the mono calibration service.
 * OnInitializeAsync must run first: it stores the shared marker lists, the unit name, the camera
 * infos and the loaded camera models, then builds the markers and computes. After that, accepted
 * marker commits, mode switches and property notifications from the size, length and offset items
 * recompute the whole set of calibrations. Results, markers, lengths and rectangle sizes share the
 * camera index, while offsets are shifted by one because camera 0 has none. Cleanup detaches the
 * handlers and drops all collected state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using MaterialDesignThemes.Wpf;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using Strings = MideNia.Common.Resources.Strings;
using UiStrings = MideNia.Calibration.Resources.Strings;

namespace MideNia.Calibration.ViewModels.Steps
{
    public class MonoManualCoordinateSystemStrategyVm : IMonoCoordinateSystemStrategyVm
    {
        private readonly IDialogService _dialogService;
        private readonly IMonoCalibrationService _calibrationService;
        
        /// <summary>
        /// Backing lists exposed read-only below; entry i of the sizes and lengths belongs to
        /// camera i, while offset entry i belongs to camera i + 1.
        /// </summary>
        private readonly ObservableCollection<PhysicalRectangleViewModel> _rectangleSizes = [];
        private readonly ObservableCollection<OriginOffsetViewModel> _csOriginOffsets = [];
        private readonly ObservableCollection<PhysicalLengthViewModel> _coordinateLengths = [];

        /// <summary>
        /// Both lists come from the caller in OnInitializeAsync; this class fills and clears them,
        /// and only one of them receives markers in a given mode.
        /// </summary>
        private IList<IPerspectiveRectangleViewModel>? _perspectiveRectangles;
        private IList<ICoordinateSystemViewModel>? _inputCoordinateLines;
        private IReadOnlyList<CameraInfoDto>? _selectedCameraInfos;
        private IReadOnlyList<IComputedCameraModel>? _selectedCameraModels;
        private IReadOnlyList<IComputedCalibration2D>? _computedCalibrations;
        private bool _isInPerspectiveMode;

        public MonoManualCoordinateSystemStrategyVm(IDialogService dialogService, IMonoCalibrationService calibrationService)
        {
            _dialogService = dialogService;
            _calibrationService = calibrationService;
            // The read-only wrappers let bindings observe every change while only this class can
            // add or remove items.
            RectangleSizes = new ReadOnlyObservableCollection<PhysicalRectangleViewModel>(_rectangleSizes);
            CsOriginOffsets = new ReadOnlyObservableCollection<OriginOffsetViewModel>(_csOriginOffsets);
            CoordinateLengths = new ReadOnlyObservableCollection<PhysicalLengthViewModel>(_coordinateLengths);
        }

        public event EventHandler<string>? ErrorsChanged;
        /// <summary>
        /// Raised after a rectangle size or length change, or a TextPt0 change on a perspective
        /// rectangle, so that marker labels can be redrawn.
        /// </summary>
        public event EventHandler? MarkersChanged;
        public event PropertyChangedEventHandler? PropertyChanged;

        public bool IsActivated { get; set; }

        public bool IsInPerspectiveMode
        {
            get => _isInPerspectiveMode;
            set
            {
                // The guard matters because every real change rebuilds all markers and discards
                // the user's placements.
                if (_isInPerspectiveMode == value) return;
                _isInPerspectiveMode = value;
                OnPropertyChanged();

                // This throws InvalidOperationException if the mode is changed before
                // OnInitializeAsync has stored the marker lists and camera infos.
                ConvertMarkers();
            }
        }

        public bool IsMultiCameraSetup { get; private set; }

        public string? LengthUnitName { get; private set; }

        public string InfoLabel => UiStrings.AdjustImagesClearPicture;

        public string? WorkingDistancesInfo { get; private set; }

        public string? PixelSizesInfo { get; private set; }

        public PackIconKind InfoIconKind => PackIconKind.Information;
        public double GridDistanceToReferencePlane => 0.0; // It makes no sense to capture Z plane depth.

        public ReadOnlyObservableCollection<PhysicalRectangleViewModel> RectangleSizes { get; }
        public ReadOnlyObservableCollection<OriginOffsetViewModel> CsOriginOffsets { get; }
        public ReadOnlyObservableCollection<PhysicalLengthViewModel> CoordinateLengths { get; }

        public async Task OnInitializeAsync(SharedCalibration2dWizardData sharedData, IList<IPerspectiveRectangleViewModel> perspectiveRectangles, IList<ICoordinateSystemViewModel> inputCoordinateLines)
        {
            if (sharedData.CameraSelectionStep == null) throw new InvalidOperationException("Logic error - CameraSelectionStep is not set.");

            _perspectiveRectangles = perspectiveRectangles;
            _inputCoordinateLines = inputCoordinateLines;
            LengthUnitName = sharedData.UnitName;
            _selectedCameraInfos = sharedData.CameraSelectionStep.GetSelectedCameras();
            // ConfigureAwait(true) resumes on the calling context, where the following steps fill
            // the bound collections.
            _selectedCameraModels = await sharedData.CameraSelectionStep.LoadCameraModelsAsync().ConfigureAwait(true);

            // Markers must exist before recomputing, because both compute paths index into them
            // once per camera model.
            InitializeMarkers(_selectedCameraInfos);
            RecomputeCalibration();
        }

        public async Task OnCommitAsync()
        {
            // If any offset compared to the initial state was not clicked by the user, it is considered unmodified.
            // In that case, show a warning and ignore the offset, leave it to be default 0.
            if (_csOriginOffsets.Any(item => !item.IsModified))
            {
                // The dialog only informs; the commit goes ahead once it returns, with the
                // unmodified offsets kept at their current values.
                await _dialogService.ShowInfo(Strings.Warning, UiStrings.OriginOffsetNotModified );
            }
        }
        public Task OnActivateAsync() => Task.CompletedTask;
        public Task OnDeactivateAsync() => Task.CompletedTask;
        
        public void Cleanup()
        {
            // Handlers are detached before the items are cleared so that no discarded item keeps
            // calling back into this instance.
            UnsubscribeEvents();
            _rectangleSizes.Clear();
            _coordinateLengths.Clear();
            _csOriginOffsets.Clear();

            IsMultiCameraSetup = false;
            // The backing field is written directly so that the setter's marker rebuild does not
            // run; the notification is then raised by hand.
            _isInPerspectiveMode = false;
            OnPropertyChanged(nameof(IsInPerspectiveMode));

            // Only the references are dropped here; the caller's marker lists themselves are not
            // cleared by Cleanup.
            _perspectiveRectangles = null;
            _inputCoordinateLines = null;
            _selectedCameraInfos = null;
            _selectedCameraModels = null;
            _computedCalibrations = null;
            LengthUnitName = null;

            WorkingDistancesInfo = null;
            PixelSizesInfo = null;
        }

        /// <summary>
        /// A null result means the step is valid, which holds as soon as any calibration has been
        /// computed.
        /// </summary>
        public string? GetValidationErrors()
        {
            if (_computedCalibrations == null)
            {
                return UiStrings.CalibrationNotComputed;
            }
            return null;
        }

        public IReadOnlyList<IComputedCalibration2D> GetComputedCalibrations()
        {
            // Throws when called before the first RecomputeCalibration or after Cleanup.
            return _computedCalibrations ?? throw new InvalidOperationException("Calibration has not been computed.");
        }

        private void RecomputeCalibration() // Called when coordinate system is created or modified.
        {
            // Both values are set by OnInitializeAsync; the compute paths check their own inputs
            // as well.
            if (LengthUnitName == null) throw new InvalidOperationException("Logic error - Length unit name is not set.");
            if (_selectedCameraInfos == null) throw new InvalidOperationException("Logic error - Camera infos are not set.");

            // The mode decides whether the rectangles or the coordinate lines feed the service;
            // the other list is not read.
            _computedCalibrations = IsInPerspectiveMode
                ? ComputePerspectiveCalibrations()
                : ComputeScaleAndOrientation();

            WorkingDistancesInfo = CalibrationUtils.GetWorkingDistancesInfo(_computedCalibrations, LengthUnitName);
            PixelSizesInfo = CalibrationUtils.GetAveragePixelSizeInfo(_computedCalibrations, LengthUnitName);

            // Show projection errors in the perspective mode.
            if (IsInPerspectiveMode && _perspectiveRectangles != null)
            {
                // Results are assumed to be index-aligned with the rectangles, and the cast
                // requires each entry to be a PerspectiveRectangleViewModel.
                for (var i = 0; i < _computedCalibrations.Count; i++)
                {
                    var projectionErrorPx = _computedCalibrations[i].GetProjectionErrorsPx();
                    ((PerspectiveRectangleViewModel)_perspectiveRectangles[i]).SetProjectionErrorPx(projectionErrorPx);
                }
            }
        }

        /// <summary>
        /// Handles the end of a drag on a rectangle, either accepting the new corners and
        /// recomputing or reverting them.
        /// </summary>
        public void CommitPerspectiveRectangle(PerspectiveRectangleViewModel perspectiveRectVm)
        {
            if (_perspectiveRectangles == null) throw new InvalidOperationException("Logic error - Perspective rectangles are not set.");

            // The marker's position in the shared list is used as its camera index.
            var cameraId = _perspectiveRectangles.IndexOf(perspectiveRectVm);
            // All four corners must pass the per-camera point check and the quadrilateral must be
            // convex and not self-intersecting; otherwise the points are restored so that invalid
            // geometry never reaches the calibration.
            if (IsCameraPointValid(perspectiveRectVm.Pt0, cameraId) &&
                IsCameraPointValid(perspectiveRectVm.PtX, cameraId) &&
                IsCameraPointValid(perspectiveRectVm.PtY, cameraId) &&
                IsCameraPointValid(perspectiveRectVm.PtXy, cameraId) &&
                perspectiveRectVm.IsRectangleConvex() &&
                perspectiveRectVm.IsNonSelfIntersecting())
            {
                // The accepted corners become the new restore point before the calibration is
                // rebuilt from them.
                perspectiveRectVm.StoreAllPoints();
                RecomputeCalibration();
            }
            else
            {
                perspectiveRectVm.RestoreAllPoints();
            }
        }

        public void CommitCoordinateSystem(CoordinateSystemViewModel coordinateSystemVm)
        {
            if (_inputCoordinateLines == null) throw new InvalidOperationException("Logic error - Input coordinate lines are not set.");
            // Both checks are preconditions only; neither value is read later in this method.
            if (LengthUnitName == null) throw new InvalidOperationException("Logic error - Length unit name is not set.");
            if (_selectedCameraModels == null) throw new InvalidOperationException("Logic error - Camera models are not set.");

            // As with rectangles, the marker's list position is its camera index, and the same
            // index selects its length entry.
            var cameraId = _inputCoordinateLines.IndexOf(coordinateSystemVm);
            if (IsCameraPointValid(coordinateSystemVm.Pt0, cameraId) &&
                IsCameraPointValid(coordinateSystemVm.PtX, cameraId))
            {
                var coordinateLengthVm = _coordinateLengths[cameraId];
                // The length is derived from its previous value and updated before the recompute,
                // so the new calibration already uses it.
                coordinateLengthVm.Value = coordinateSystemVm.GetPhysicalLength(coordinateLengthVm.Value); // Update the physical length according to the new pixel sizes.
                
                coordinateSystemVm.StoreAllPoints();
                RecomputeCalibration();
            }
            else
            {
                coordinateSystemVm.RestoreAllPoints();
            }
        }

        /// <summary>
        /// Builds one SimpleCoordSystemInfo per camera model, pairing the marker geometry with its
        /// world origin and entered physical length.
        /// </summary>
        private IReadOnlyList<IComputedCalibration2D> ComputeScaleAndOrientation()
        {
            if (_inputCoordinateLines == null) throw new InvalidOperationException("Logic error - Input coordinate lines are not set.");
            if (_selectedCameraModels == null) throw new InvalidOperationException("Logic error - Camera models are not set.");
            if (_selectedCameraInfos == null) throw new InvalidOperationException("Logic error - Camera infos are not set.");
            if (LengthUnitName == null) throw new InvalidOperationException("Logic error - Length unit name is not set.");

            // The count comes from the camera models, so the coordinate lines and lengths must
            // hold at least that many entries.
            var count = _selectedCameraModels.Count;
            var coordSystemInfos = new SimpleCoordSystemInfo[count];
            for (var i = 0; i < count; i++)
            {
                var worldOrigin = GetWorldOrigin(i);
                var coordinateLengthVm = CoordinateLengths[i];
                var coordinateSystemVm = (CoordinateSystemViewModel)_inputCoordinateLines[i];
                coordSystemInfos[i] = coordinateSystemVm.GetCoordSystemInfo(worldOrigin, coordinateLengthVm.Value);
            }

            return _calibrationService.ComputeCalibration(_selectedCameraModels, _selectedCameraInfos, coordSystemInfos, LengthUnitName);
        }

        private IReadOnlyList<IComputedCalibration2D> ComputePerspectiveCalibrations()
        {
            if (_perspectiveRectangles == null) throw new InvalidOperationException("Logic error - Perspective rectangles are not set.");
            if (_selectedCameraModels == null) throw new InvalidOperationException("Logic error - Camera models are not set.");
            if (_selectedCameraInfos == null) throw new InvalidOperationException("Logic error - Camera infos are not set.");
            if (LengthUnitName == null) throw new InvalidOperationException("Logic error - Length unit name is not set.");

            // As above, one entry per camera model, each rectangle cast to its concrete type to
            // obtain its info.
            var count = _selectedCameraModels.Count;
            var simplePerspectiveInfos = new SimplePerspectiveInfo[count];
            for (var i = 0; i < count; i++)
            {
                var perspectiveVm = (PerspectiveRectangleViewModel)_perspectiveRectangles[i];
                var worldOrigin = GetWorldOrigin(i);
                simplePerspectiveInfos[i] = perspectiveVm.GetSimplePerspectiveInfo(worldOrigin);
            }

            return _calibrationService.ComputeCalibration(_selectedCameraModels, _selectedCameraInfos, simplePerspectiveInfos, LengthUnitName);
        }

        private void InitializeMarkers(IReadOnlyList<CameraInfoDto> cameraInfoDtos)
        {
            var cameraCount = cameraInfoDtos.Count;
            // With a single camera no offsets are created, since only cameras after the first get
            // one.
            IsMultiCameraSetup = cameraCount > 1;
            
            for (var camId = 0; camId < cameraCount; camId++)
            {
                var cameraResPx = cameraInfoDtos[camId].MaxResolutionPx;

                // For a 1920x1080 camera, the smaller side 1080 gives an axis size of 360, and the
                // next line places the square at (780, 360) with sides of 360.
                var axisSizeScale = Math.Min(cameraResPx.Width, cameraResPx.Height) / 3; // Axis will occupy 1/3 of the image.
                var initialMarkerPosition = new Rectangle2D(cameraResPx.Width * 0.5 - axisSizeScale * 0.5, // Initial rectangle scaled at camera center.
                    cameraResPx.Height * 0.5 - axisSizeScale * 0.5,
                    axisSizeScale, axisSizeScale);

                // Camera 0 is the reference, so the offset list ends up with one entry fewer than
                // there are cameras.
                var originOffset = camId > 0 ? AddOriginOffset(camId, cameraInfoDtos) : null;

                if (IsInPerspectiveMode)
                {
                    AddPhysicalRectangle(originOffset, camId, axisSizeScale, initialMarkerPosition);
                }
                else
                {
                    AddCoordinateSystemViewModel(originOffset, camId, axisSizeScale, initialMarkerPosition);
                }
            }
        }

        private OriginOffsetViewModel AddOriginOffset(int cameraIndex, IReadOnlyList<CameraInfoDto> cameraInfoDtos)
        {
            // Offset is relative to preceding [0] camera including its offsets.
            var offset = 0.0;
            // With widths 1920 and 1280 for cameras 0 and 1, camera 1 starts at 1920 and camera 2
            // at 3200, as if the images were laid side by side.
            for (var i = 0; i < cameraIndex; i++)
            {
                offset += cameraInfoDtos[i].MaxResolutionPx.Width;
            }

            var element = new OriginOffsetViewModel($"Cam0 → Cam{cameraIndex}", offset);
            // Edits to the offset then go to OriginOffsetOnPropertyChanged; UnsubscribeEvents
            // removes this handler again.
            element.PropertyChanged += OriginOffsetOnPropertyChanged;
            _csOriginOffsets.Add(element);

            return element;
        }

        private void AddPhysicalRectangle(OriginOffsetViewModel? associatedOriginOffset, int cameraId, double axisSize, Rectangle2D initialMarkerPosition)
        {
            if (_perspectiveRectangles == null) throw new InvalidOperationException("Logic error - Perspective rectangles are not set.");

            // Width and height start at the pixel axis size; the unit name is asserted non-null
            // because OnInitializeAsync sets it before markers are built.
            var rectangleSize = new PhysicalRectangleViewModel($"Cam{cameraId}", axisSize, axisSize, LengthUnitName!);
            rectangleSize.PropertyChanged += PhysicalRectangleOnPropertyChanged;

            // The origin sits at the bottom-left corner, X runs to the bottom-right, Y to the
            // top-left, and XY is the opposite corner.
            var pt0 = new CameraPointPx(cameraId, initialMarkerPosition.BottomLeft);
            var ptX = new CameraPointPx(cameraId, initialMarkerPosition.BottomRight);
            var ptY = new CameraPointPx(cameraId, initialMarkerPosition.TopLeft);
            var ptXy = new CameraPointPx(cameraId, initialMarkerPosition.TopRight);
            var perspectiveVm = new PerspectiveRectangleViewModel(rectangleSize, associatedOriginOffset, pt0, ptX, ptY, ptXy);
            
            perspectiveVm.PropertyChanged += PerspectiveRectangleOnPropertyChanged;
            _perspectiveRectangles.Add(perspectiveVm);
            // Marker and size are appended together so that they keep the same index.
            _rectangleSizes.Add(rectangleSize);
        }

        private void AddCoordinateSystemViewModel(OriginOffsetViewModel? associatedOriginOffset, int cameraId, double axisSize, Rectangle2D rect)
        {
            if (_inputCoordinateLines == null) throw new InvalidOperationException("Logic error - Input coordinate lines are not set.");

            // The physical length starts equal to the pixel axis size, expressed in the current
            // unit.
            var coordinateLength = new PhysicalLengthViewModel($"Cam{cameraId}", axisSize, LengthUnitName);
            coordinateLength.PropertyChanged += LengthVmOnPropertyChanged;

            var pt0 = rect.BottomLeft;
            var ptX = rect.BottomRight;
            var ptY = rect.TopLeft;
            var csViewModel = new CoordinateSystemViewModel(pt0, ptX, ptY, cameraId){ TextX = "X: " + coordinateLength.GetCanvasString() };
            
            // Camera 0 has no offset, so its origin label shows zero in both axes.
            var offsetX = associatedOriginOffset?.OffsetX ?? 0.0;
            var offsetY = associatedOriginOffset?.OffsetY ?? 0.0;
            csViewModel.UpdateTextPt0(offsetX, offsetY, coordinateLength.ElementName);
            
            _inputCoordinateLines.Add(csViewModel);
            _coordinateLengths.Add(coordinateLength);
        }

        private bool IsCameraPointValid(CameraPointPx? cameraPoint, int intendedCameraIndex)
        {
            if (_selectedCameraInfos == null) return false;

            // The image sizes are rebuilt on every check, and the point is judged against the size
            // at the intended camera index.
            var imgSizes = _selectedCameraInfos.Select(c => c.MaxResolutionPx).ToArray();
            return CalibrationUtils.IsCameraPointValid(cameraPoint, intendedCameraIndex, imgSizes);
        }

        private void ConvertMarkers() // When converting the view mode from a coordinate system to a perspective rectangle (or vice versa), we delete old markers and create new ones in a new mode.
        {
            if (_perspectiveRectangles == null) throw new InvalidOperationException("Logic error - Perspective rectangles are not set.");
            if (_inputCoordinateLines == null) throw new InvalidOperationException("Logic error - Input coordinate lines are not set.");
            if (_selectedCameraInfos == null) throw new InvalidOperationException("Logic error - Image sizes are not set.");

            // A rebuild recreates the lengths, sizes and offsets from their defaults as well, so
            // entered offsets are reset on every mode switch.
            UnsubscribeEvents();
            _perspectiveRectangles.Clear();
            _rectangleSizes.Clear();
            _inputCoordinateLines.Clear();
            _coordinateLengths.Clear();
            _csOriginOffsets.Clear();

            InitializeMarkers(_selectedCameraInfos);
            RecomputeCalibration();
        }

        /// <summary>
        /// Camera 0 sits at (0, 0); camera i reads offset i - 1, so camera 2 uses the second offset
        /// entry.
        /// </summary>
        private Point2D GetWorldOrigin(int cameraIndex)
        {
            return new Point2D(cameraIndex > 0 ? _csOriginOffsets[cameraIndex-1].OffsetX : 0.0,
                               cameraIndex > 0 ? _csOriginOffsets[cameraIndex-1].OffsetY : 0.0);
        }

        private void UnsubscribeEvents()
        {
            foreach (var rectangleSize in _rectangleSizes)
            {
                rectangleSize.PropertyChanged -= PhysicalRectangleOnPropertyChanged;
            }

            foreach (var lengthVm in _coordinateLengths)
            {
                lengthVm.PropertyChanged -= LengthVmOnPropertyChanged;
            }

            foreach (var offsetVm in _csOriginOffsets)
            {
                offsetVm.PropertyChanged -= OriginOffsetOnPropertyChanged;
            }
            
            // The perspective list can be null before initialization or after Cleanup, whereas the
            // three owned collections always exist.
            if (_perspectiveRectangles != null)
            {
                foreach (var perspectiveRectVm in _perspectiveRectangles)
                {
                    perspectiveRectVm.PropertyChanged -= PerspectiveRectangleOnPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Only width and height changes trigger a recompute; other notifications from the size
        /// item are ignored.
        /// </summary>
        private void PhysicalRectangleOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_perspectiveRectangles == null) throw new InvalidOperationException("Logic error - Perspective rectangles are not set.");

            if (e.PropertyName == nameof(PhysicalRectangleViewModel.Width) || 
                e.PropertyName == nameof(PhysicalRectangleViewModel.Height))
            {
                RecomputeCalibration();
                MarkersChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void LengthVmOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Unlike the size handler, this one recomputes on every property notification from a
            // length item.
            if (_inputCoordinateLines == null) throw new InvalidOperationException("Logic error - Input coordinate lines are not set.");

            RecomputeCalibration();

            // Physical length textbox refreshes rectangles' ElementNames, need to update them for marker label.
            var coordinateLengthVm = (PhysicalLengthViewModel)sender!;
            // The sender's position among the lengths is also the index of its coordinate-system
            // marker.
            var coordinateLengthIndex = _coordinateLengths.IndexOf(coordinateLengthVm);
            _inputCoordinateLines[coordinateLengthIndex].TextX = "X: " + coordinateLengthVm.GetCanvasString();

            MarkersChanged?.Invoke(this, EventArgs.Empty);
        }

        private void PerspectiveRectangleOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only changes to the origin label matter here, so the canvas refreshes that label.
            if (e.PropertyName == nameof(IPerspectiveRectangleViewModel.TextPt0))
            {
                MarkersChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OriginOffsetOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OriginOffsetViewModel.OffsetX) || e.PropertyName == nameof(OriginOffsetViewModel.OffsetY))
            {
                RecomputeCalibration();

                // Origin offset textbox refreshes rectangles' ElementNames, need to update them for marker labels.
                var originOffsetVm = (OriginOffsetViewModel)sender!;
                var originOffsetIndex = _csOriginOffsets.IndexOf(originOffsetVm);
                // Offset entry i belongs to camera i + 1, because camera 0 has no offset.
                var coordSysVmIndex = originOffsetIndex + 1;
                // The label update is skipped when no coordinate-system marker exists at that
                // index, for example in perspective mode.
                if (_inputCoordinateLines != null && coordSysVmIndex < _inputCoordinateLines.Count)
                {
                    var coordSysVm = (CoordinateSystemViewModel)_inputCoordinateLines[coordSysVmIndex];
                    var coordinateLengthVm = _coordinateLengths[coordSysVmIndex];
                    coordSysVm.UpdateTextPt0(originOffsetVm.OffsetX, originOffsetVm.OffsetY, coordinateLengthVm.ElementName);
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            var eventArgs = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
