/*
 * Lets the user place a 2D coordinate system (origin, x-axis end, y-axis end) on each camera
 * image, give a physical length for each x axis and, when the cameras are calibrated together,
 * give each later camera's origin offset from camera 0. The results are checked by running a
 * simple 2D calibration. InitializeMarkers builds parallel per-camera collections: the editable
 * systems, a last-accepted snapshot of each, the length viewmodels and the offsets.
 * CommitCoordinateSystem either accepts an edit, rescaling the length so the units per pixel stay
 * fixed, or restores the snapshot. InvertYAxis flips handedness for every camera, and
 * GetValidationErrors turns everything into calibration input and reports the first problem or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using GalriNor.Types;
using GalriNor.Types.Calibration;
using MediatR;
using Prism.Commands;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using MideNia.Calibration.Resources;
using MideNia.Common;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Devices;
using WpfCanvas.Overlays.Markers.ViewModels;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

namespace MideNia.Calibration.ViewModels.Steps {
    /// <summary>
    /// Step viewmodel for the scale-and-orientation definition; all per-camera lists below are
    /// index-aligned by camera index.
    /// </summary>
    public class CalibScaleAndOrientationDefinitionVm : CalibDefinitionVmBase, ICalibScaleAndOrientationDefinitionVm {
        private bool _hasOffsetSelection;

        /// <summary>
        /// Cast of the base service; it holds only if the service came from
        /// CreateCalibrationServiceAsync below, otherwise every access throws InvalidCastException.
        /// </summary>
        private ISimpleCalibrationService SimpleCalibrationService => (ISimpleCalibrationService)CalibrationService;

        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> InputCoordinateLines { get; }

        private readonly ObservableCollection<ICoordinateSystemViewModel> _inputCoordinateLines = new ObservableCollection<ICoordinateSystemViewModel>();

        /// <summary>
        /// Copies of the last accepted system per camera, kept as separate objects so edits to the
        /// input items do not change them; used to restore rejected edits and as the baseline for
        /// rescaling lengths.
        /// </summary>
        private readonly List<ICoordinateSystemViewModel> _lastValidCoordinateLines = new List<ICoordinateSystemViewModel>();

        public ReadOnlyObservableCollection<PhysicalLengthViewModel> CoordinateLengths { get; }

        private readonly ObservableCollection<PhysicalLengthViewModel> _coordinateLengths = new ObservableCollection<PhysicalLengthViewModel>();

        public ReadOnlyObservableCollection<OriginOffsetViewModel> CoordinateOffsets { get; }

        /// <summary>
        /// Holds one entry per camera after camera 0, so entry c-1 is the origin offset of camera c
        /// relative to camera 0.
        /// </summary>
        private readonly ObservableCollection<OriginOffsetViewModel> _coordinateOffsets = new ObservableCollection<OriginOffsetViewModel>();

        public ICommand InvertYAxisCommand { get; }

        /// <summary>
        /// True only when there are several cameras and they are not independent; decided in
        /// InitializeMarkers and reset by Cleanup.
        /// </summary>
        public bool HasOffsetSelection {
            get => _hasOffsetSelection;
            private set {
                if (_hasOffsetSelection == value) {
                    return;
                }

                _hasOffsetSelection = value;
                OnPropertyChanged(nameof(HasOffsetSelection));
            }
        }

        public override bool ConfirmDiscard => false;

        public CalibScaleAndOrientationDefinitionVm(IMediator mediator, ICameraControlViewModel cameraControlViewModel, IDeviceControlViewModel deviceControlViewModel)
            : base(mediator, cameraControlViewModel, deviceControlViewModel) {
            // The camera control is optional, so the shutter flag is set only when one was
            // supplied.
            if (CameraControlViewModel != null) {
                CameraControlViewModel.IsIndependentShutterAvailable = true;
            }

            // Read-only wrappers over the backing collections let bindings observe changes while
            // only this class edits them.
            InputCoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_inputCoordinateLines);
            CoordinateLengths = new ReadOnlyObservableCollection<PhysicalLengthViewModel>(_coordinateLengths);
            CoordinateOffsets = new ReadOnlyObservableCollection<OriginOffsetViewModel>(_coordinateOffsets);
            
            InvertYAxisCommand = new DelegateCommand(InvertYAxis);
        }

        public override string GetValidationErrors() {
            if (CalibConfigurationStep == null) {
                throw new InvalidOperationException("Configuration step is not assigned.");
            }

            // Offsets are expected for every camera but the first, so three cameras need three
            // lines, three lengths and two offsets.
            if (InputCoordinateLines.Count != CameraCount || CoordinateLengths.Count != CameraCount
                || (HasOffsetSelection && CoordinateOffsets.Count != CameraCount - 1)) {
                return Strings.InvalidComponentCount;
            }

            // Create the input for the 2D calibration.
            var coordSystems = new SimpleCoordSystemInfo[CameraCount];
            // Without offset selection each camera gets its own origin at (nextOffset,
            // nextOffset), then nextOffset grows by 100 times that camera's length. With lengths
            // 10 and 20, camera 0 sits at (0,0) and camera 1 at (1000,1000).
            double nextOffset = 0;
            for (int c = 0; c < CameraCount; c++) {
                var cs = (CoordinateSystemViewModel)InputCoordinateLines[c];
                var length = CoordinateLengths[c];
                if (cs.Pt0 == null || cs.PtX == null) {
                    return String.Format(Resources.Strings.PointsMustBeSpecified, c);
                }

                // Both points must carry the index of the camera whose slot they occupy.
                if (cs.Pt0.Value.CameraIndex != c || cs.PtX.Value.CameraIndex != c) {
                    return String.Format(Resources.Strings.PointsMustBelongToCamera, c);
                }

                if (length.Value <= 0) {
                    return String.Format(Resources.Strings.XAxisLengthMustBePositive, c);
                }

                // Pixel length of the x axis; zero when origin and x end coincide, which would
                // make PixelSize undefined.
                double aoiSizes = new Line2D(cs.Pt0.Value.PointPx, cs.PtX.Value.PointPx).Length;
                if (aoiSizes <= 0) {
                    return String.Format(Resources.Strings.XAxisLengthZero, c);
                }

                double lastOffsetX;
                double lastOffsetY;
                // Set the offset value.
                if (HasOffsetSelection && c > 0) {
                    lastOffsetX = CoordinateOffsets[c - 1].OffsetX;
                    lastOffsetY = CoordinateOffsets[c - 1].OffsetY;
                } else {
                    lastOffsetX = nextOffset;
                    lastOffsetY = nextOffset;
                    nextOffset += length.Value * 100;
                }

                // PixelSize is physical units per pixel, e.g. a length of 50 over a 200 px axis
                // gives 0.25.
                coordSystems[c] = new SimpleCoordSystemInfo {
                    XAxis0Px = new Line2D(cs.Pt0.Value.PointPx, cs.PtX.Value.PointPx),
                    IsLeftHanded = cs.IsLeftHanded,
                    WorldOrigin = new Point2D(lastOffsetX, lastOffsetY),
                    PixelSize = length.Value / aoiSizes,
                };
            }

            // Any calibration failure is turned into its message; returning null means the step is
            // valid.
            try {
                SimpleCalibrationService.Calibrate(coordSystems, CalibConfigurationStep.CamerasIndependent);
            }
            catch (Exception ex) {
                return ex.Message;
            }

            return null;
        }

        public void CommitCoordinateSystem(ICoordinateSystemViewModel coordinateSystemVm) {
            if (coordinateSystemVm == null) {
                throw new ArgumentNullException(nameof(coordinateSystemVm));
            }

            var csVm = coordinateSystemVm as CoordinateSystemViewModel;
            if (csVm == null) {
                throw new ArgumentException("CoordinateSystemViewModel expected.");
            }

            // Position of the edited item, used to reach the matching snapshot and length.
            int i = _inputCoordinateLines.IndexOf(csVm);

            // Both points must be valid for this camera to accept the edit; otherwise the snapshot
            // is restored.
            if (IsCameraPointValid(coordinateSystemVm.Pt0, i) && IsCameraPointValid(coordinateSystemVm.PtX, i)) {
                var lastCs = _lastValidCoordinateLines[i];
                if (lastCs.Pt0 == null || lastCs.PtX == null) {
                    throw new ArgumentNullException(nameof(lastCs));
                }

                double oldV = lastCs.Pt0.Value.PointPx.DistanceTo(lastCs.PtX.Value.PointPx);
                // The ratio of the length to the old pixel distance is kept. A snapshot distance
                // of 200 px with a length of 50 gives 0.25, so a new 300 px axis yields a length
                // of 75.
                double multiplier = _coordinateLengths[i].Value / oldV;
                if (coordinateSystemVm.Pt0 == null || coordinateSystemVm.PtX == null) {
                    throw new ArgumentNullException(nameof(coordinateSystemVm));
                }

                double apls = coordinateSystemVm.Pt0.Value.PointPx.DistanceTo(coordinateSystemVm.PtX.Value.PointPx);
                // A fresh copy becomes the new snapshot, so later edits to the input object cannot
                // alter it.
                _lastValidCoordinateLines[i] = new CoordinateSystemViewModel{
                    Pt0 = coordinateSystemVm.Pt0,
                    PtX = coordinateSystemVm.PtX,
                    PtY = coordinateSystemVm.PtY,
                    TextX = coordinateSystemVm.TextX,
                    IsLeftHanded = csVm.IsLeftHanded,
                };
                _coordinateLengths[i].Value = apls * multiplier;
            } else {
                var actualCs = (CoordinateSystemViewModel)_lastValidCoordinateLines[i];
                // Replacing the element, rather than editing it, makes the collection notify
                // observers so the canvas shows the restored system.
                _inputCoordinateLines[i] = new CoordinateSystemViewModel{
                    Pt0 = actualCs.Pt0,
                    PtX = actualCs.PtX,
                    PtY = actualCs.PtY,
                    TextX = actualCs.TextX,
                    IsLeftHanded = actualCs.IsLeftHanded,
                };
            }
        }

        public override async Task InitializeAsync(
            ICalib2dConfigurationStepVm configurationStep,
            ICalib2dCalibrationMethodStepVm calibrationMethodStep,
            IReadOnlyList<IComputedCalibration> cameraModels,
            string originalCalibrationId) {
            // The base initialization runs first; after it, the original coordinate system for
            // camera 0 is refreshed.
            await base.InitializeAsync(configurationStep, calibrationMethodStep, cameraModels, originalCalibrationId).ConfigureAwait(true);
            await RefreshOriginalCoordinateSystem(0).ConfigureAwait(true);
        }

        protected override void InitializeMarkers(IReadOnlyList<GalriNor.Types.Geometry.Size2I> aoiSizes, IReadOnlyList<IComputedCalibration> cameraModels, bool camerasIndependent) {
            // All collections are rebuilt from scratch, one entry per AOI, so their indices match
            // camera indices.
            _inputCoordinateLines.Clear();
            _lastValidCoordinateLines.Clear();
            _coordinateLengths.Clear();
            _coordinateOffsets.Clear();
            
            HasOffsetSelection = aoiSizes.Count > 1 && !camerasIndependent;

            for(int i = 0; i < aoiSizes.Count; i++) {
                var aoiSize = aoiSizes[i];
                int axisSize = GetCoordinateSystemAxisSize(aoiSize);
                // The input and the snapshot are created as two separate objects with the same
                // geometry.
                var inputCsVm = CreateCoordinateSystemVmForAoi(aoiSize, axisSize, i);

                // The length starts equal to the default axis size in pixels, expressed in
                // LengthUnit, and is labelled by camera index.
                var lengthVm = new PhysicalLengthViewModel($"C{i}", axisSize, LengthUnit);
                // Keeps the x-axis label on the canvas in step with this length.
                lengthVm.PropertyChanged += LengthVmOnPropertyChanged;
                inputCsVm.TextX = lengthVm.GetCanvasString();
                _inputCoordinateLines.Add(inputCsVm);

                var lastCsVm = CreateCoordinateSystemVmForAoi(aoiSize, axisSize, i);
                lastCsVm.TextX = lengthVm.GetCanvasString();
                _lastValidCoordinateLines.Add(lastCsVm);

                _coordinateLengths.Add(lengthVm);

                // Offsets start at 0 and exist only for cameras after the first, each measured
                // from camera 0.
                if (HasOffsetSelection && i > 0) {
                    var offsetVm = new OriginOffsetViewModel($"C0 → C{i}", 0);
                    _coordinateOffsets.Add(offsetVm);
                }
            }
        }

        protected override async Task<ICalibrationService> CreateCalibrationServiceAsync(
            IReadOnlyList<CameraInfoDto> cameraInfoDtos,
            CalibrationSettingsDto calibrationSettings,
            IReadOnlyList<IComputedCalibration> computedCameraModels) {
            string unitName = calibrationSettings.GridInfo.UnitName;
            // The unit name comes from the grid settings of the calibration settings.
            var command = new CreateSimpleCalibrationService(cameraInfoDtos, computedCameraModels, unitName, 0);
            return await Mediator.Send(command).ConfigureAwait(true);
        }

        /// <summary>
        /// Creates coordinate system viewmodel for the specified AOI.
        /// Origin is placed to a lower-left corner, +x axis points towards right, +y axis points upwards.
        /// </summary>
        private static CoordinateSystemViewModel CreateCoordinateSystemVmForAoi(GalriNor.Types.Geometry.Size2I imageSize, int axisSize, int cameraId) {
            // With a 640x480 image and an axis size of 100 the origin is (270,290), the x end is
            // (370,290) and the y end is (270,190). Image y grows downward, so the y end lies
            // above the origin.
            var pt0Px = new GalriNor.Types.Geometry.Point2D(imageSize.Width * 0.5 - axisSize * 0.5, imageSize.Height * 0.5 + axisSize * 0.5);
            var ptXPx = new GalriNor.Types.Geometry.Point2D(imageSize.Width * 0.5 + axisSize * 0.5, imageSize.Height * 0.5 + axisSize * 0.5);
            var ptYPx = new GalriNor.Types.Geometry.Point2D(imageSize.Width * 0.5 - axisSize * 0.5, imageSize.Height * 0.5 - axisSize * 0.5);
            return new CoordinateSystemViewModel {
                Pt0 = new CameraPointPx(cameraId, pt0Px),
                PtX = new CameraPointPx(cameraId, ptXPx),
                PtY = new CameraPointPx(cameraId, ptYPx),
            };

        }

        private void LengthVmOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // The handler needs the canvas to redraw the label, so a change arriving before the
            // canvas exists is treated as an error.
            if (ImageCanvas == null) {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            var lengthVm = (PhysicalLengthViewModel)sender;
            // The camera is found by the sender's position in CoordinateLengths, which matches the
            // index of its coordinate system.
            int i = CoordinateLengths.IndexOf(lengthVm);
            _inputCoordinateLines[i].TextX = lengthVm.GetCanvasString();
            ImageCanvas.RefreshCanvas();
        }

        private void InvertYAxis() {
            if (ImageCanvas == null) {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            for(int i = 0; i < _inputCoordinateLines.Count; i++) {
                var cs = (CoordinateSystemViewModel)_inputCoordinateLines[i];
                {
                    // For each camera the y axis is rebuilt as the x-axis vector turned 90
                    // degrees, with the turn direction set by the new handedness. For an x axis of
                    // (100,0), left-handed gives (0,100), which points down the image, and
                    // right-handed gives (0,-100).
                    if (cs.Pt0 != null && cs.PtX != null) {
                        var axis = cs.PtX.Value.PointPx - cs.Pt0.Value.PointPx;

                        cs.IsLeftHanded = !cs.IsLeftHanded;

                        var yAxisVector = cs.IsLeftHanded
                            ? new GalriNor.Types.Geometry.Point2D(-axis.Y, axis.X)
                            : new GalriNor.Types.Geometry.Point2D(axis.Y, -axis.X);

                        cs.PtY = new CameraPointPx(i, cs.Pt0.Value.PointPx + yAxisVector);
                        // The snapshot is updated too, so a later rejected edit restores the
                        // flipped orientation rather than the old one.
                        _lastValidCoordinateLines[i] = new CoordinateSystemViewModel {
                            Pt0 = cs.Pt0,
                            PtX = cs.PtX,
                            PtY = cs.PtY,
                            TextX = cs.TextX,
                            IsLeftHanded = cs.IsLeftHanded,
                        };
                    }
                }
            }

            // The canvas is redrawn once after all cameras have been updated.
            ImageCanvas.RefreshCanvas();
        }

        public override void Cleanup() {
            // The base cleanup runs first, then all per-camera state is dropped; resetting
            // HasOffsetSelection raises a change notification if it was true.
            base.Cleanup();

            _inputCoordinateLines.Clear();
            _lastValidCoordinateLines.Clear();
            _coordinateLengths.Clear();
            _coordinateOffsets.Clear();

            HasOffsetSelection = false;
        }
    }
}
