/*
 * Holds the markers for a calibration step that sets each camera's scale from a drawn coordinate
 * system and a caliper of known physical length. InitializeMarkers fills four parallel per-camera
 * lists: coordinate systems, live calipers, last accepted calipers and physical lengths. These
 * must stay aligned by camera index. Caliper edits pass through CommitCaliper, which either
 * rescales the physical length or reverts the caliper. GetValidationErrors turns the markers into
 * per-camera scale models and runs the calibration service. It returns the first problem as text,
 * or null when every check and the calibration succeed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Devices;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration;
using MediatR;
using WpfCanvas.Overlays.Markers.ViewModels;
using Line2D = GalriNor.Types.Geometry.Lines.Line2D;

namespace MideNia.Calibration.ViewModels.Steps
{
    public class CalibScaleOnlyDefinitionVm : CalibDefinitionVmBase, ICalibScaleOnlyDefinitionVm
    {
        private readonly ObservableCollection<ICoordinateSystemViewModel> _coordinateLines
            = new ObservableCollection<ICoordinateSystemViewModel>();
        private readonly ObservableCollection<ICaliperViewModel> _caliperLines
            = new ObservableCollection<ICaliperViewModel>();
        /// <summary>
        /// Last accepted caliper per camera, indexed like _caliperLines. CommitCaliper uses it as
        /// the reference pixel length and restores it when an edit is rejected.
        /// </summary>
        private readonly List<ICaliperViewModel> _lastValidCaliperLines = new List<ICaliperViewModel>();
        /// <summary>
        /// Physical length per camera. Each item's PropertyChanged is hooked to
        /// LengthVmOnPropertyChanged so the matching caliper label follows its value.
        /// </summary>
        private readonly ObservableCollection<PhysicalLengthViewModel> _caliperLengths
            = new ObservableCollection<PhysicalLengthViewModel>();

        public CalibScaleOnlyDefinitionVm(
            IMediator mediator,
            ICameraControlViewModel cameraControlViewModel,
            IDeviceControlViewModel deviceControlViewModel
        )
            : base(mediator, cameraControlViewModel, deviceControlViewModel)
        {
            if (CameraControlViewModel != null)
            {
                CameraControlViewModel.IsIndependentShutterAvailable = true;
            }

            // Read-only wrappers let views observe adds, removes and replacements while only this
            // class changes the underlying lists.
            CoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_coordinateLines);
            CaliperLines = new ReadOnlyObservableCollection<ICaliperViewModel>(_caliperLines);
            CaliperLengths = new ReadOnlyObservableCollection<PhysicalLengthViewModel>(_caliperLengths);
        }

        public ReadOnlyObservableCollection<ICoordinateSystemViewModel>
            CoordinateLines
        { get; }

        public ReadOnlyObservableCollection<ICaliperViewModel>
            CaliperLines
        { get; }

        public ReadOnlyObservableCollection<PhysicalLengthViewModel>
            CaliperLengths
        { get; }

        /// <summary>
        /// The cast throws InvalidCastException if the base holds another service type.
        /// CreateCalibrationServiceAsync below obtains its service through
        /// CreateSimpleCalibrationService.
        /// </summary>
        private ISimpleCalibrationService SimpleCalibrationService
            => (ISimpleCalibrationService)CalibrationService;

        private bool _isCoordinateSystemVisible = true;

        /// <summary>
        ///     Flag indicating whether the coordinate system should be visible.
        /// </summary>
        public bool IsCoordinateSystemVisible
        {
            get => _isCoordinateSystemVisible;
            set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing changed.
                if (_isCoordinateSystemVisible == value)
                {
                    return;
                }

                _isCoordinateSystemVisible = value;
                OnPropertyChanged(nameof(IsCoordinateSystemVisible));
            }
        }

        public override bool ConfirmDiscard => false;

        /// <summary>
        /// Throws when no configuration step is assigned. Otherwise it returns a message for the
        /// first failing camera, the calibration exception's message, or null on success. A
        /// successful call has already run the calibration as a side effect.
        /// </summary>
        public override string GetValidationErrors()
        {
            if (CalibConfigurationStep == null)
            {
                throw new InvalidOperationException("Configuration step is not assigned.");
            }

            // InitializeMarkers builds one entry per camera in each list. A mismatch would make
            // the index-based pairing below wrong.
            if (CoordinateLines.Count != CameraCount
                || CaliperLines.Count != CameraCount
                || CaliperLengths.Count != CameraCount)
            {
                return Strings.InvalidComponentCount;
            }

            var cameraModels = new SimpleCoordSystemInfo[CameraCount];

            for (var cameraIndex = 0; cameraIndex < CameraCount; cameraIndex++)
            {
                // The concrete type is needed for IsLeftHanded. The cast throws if another
                // implementation sits in the list.
                var coordSystem = (CoordinateSystemViewModel)CoordinateLines[cameraIndex];
                var caliper = CaliperLines[cameraIndex];
                var caliperLength = CaliperLengths[cameraIndex];

                // Check points
                if (coordSystem.Pt0 == null
                    || coordSystem.PtX == null
                    || coordSystem.PtY == null)
                {
                    return string.Format(Strings.PointsMustBeSpecified, cameraIndex);
                }

                // Every point must lie on the camera whose slot it occupies, so that all pixel
                // coordinates come from the same image.
                if (coordSystem.Pt0.Value.CameraIndex != cameraIndex
                    || coordSystem.PtX.Value.CameraIndex != cameraIndex
                    || coordSystem.PtY.Value.CameraIndex != cameraIndex)
                {
                    return string.Format(Strings.PointsMustBelongToCamera, cameraIndex);
                }

                // Check caliper
                if (caliper.StartPoint == null
                    || caliper.EndPoint == null)
                {
                    return string.Format(Strings.CaliperEndPointsMustBeSpecified, cameraIndex);
                }

                if (caliper.StartPoint.Value.CameraIndex != cameraIndex
                    || caliper.EndPoint.Value.CameraIndex != cameraIndex)
                {
                    return string.Format(Strings.CaliperEndPointsMustBelongToCamera, cameraIndex);
                }

                // Caliper length in pixels, used as the divisor for PixelSize.
                var distance
                    = new Line2D(caliper.StartPoint.Value.PointPx, caliper.EndPoint.Value.PointPx)
                        .Length;

                // A zero pixel length would make PixelSize a division by zero.
                if (distance <= 0)
                {
                    return string.Format(Strings.CaliperLengthZero, cameraIndex);
                }

                // Check real length
                if (caliperLength.Value <= 0)
                {
                    return string.Format(Strings.CaliperLengthMustBePositive, cameraIndex);
                }

                // The X axis runs from Pt0 to PtX, and PtY is only checked for presence and
                // camera. Example: a 200 px caliper set to 10 gives PixelSize 10 / 200 = 0.05
                // units per pixel.
                cameraModels[cameraIndex] = new SimpleCoordSystemInfo
                {
                    XAxis0Px = new Line2D(coordSystem.Pt0.Value.PointPx, coordSystem.PtX.Value.PointPx),
                    IsLeftHanded = coordSystem.IsLeftHanded,
                    WorldOrigin = new Point2D(0, 0),
                    PixelSize = caliperLength.Value / distance
                };
            }

            // Calibration failures are returned as validation text rather than passed on as
            // exceptions.
            try
            {
                SimpleCalibrationService.Calibrate(cameraModels, CalibConfigurationStep.CamerasIndependent);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return null;
        }

        /// <summary>
        /// caliperVm must be an instance held in CaliperLines, since its camera index is found by
        /// reference. Valid endpoints rescale the stored physical length. Invalid ones put the last
        /// accepted caliper back in that slot.
        /// </summary>
        public void CommitCaliper(ICaliperViewModel caliperVm)
        {
            if (caliperVm == null)
            {
                throw new ArgumentNullException(nameof(caliperVm));
            }

            var cameraIndex = _caliperLines.IndexOf(caliperVm);

            if (IsCameraPointValid(caliperVm.StartPoint, cameraIndex)
                && IsCameraPointValid(caliperVm.EndPoint, cameraIndex))
            {
                // The last accepted caliper is read before it is overwritten, because its length
                // is the reference for the scale.
                var lastCaliper = _lastValidCaliperLines[cameraIndex];

                if (lastCaliper.StartPoint == null
                    || lastCaliper.EndPoint == null
                )
                {
                    throw new ArgumentNullException(nameof(lastCaliper));
                }

                var initialCaliperLength
                    = lastCaliper.StartPoint.Value.PointPx.DistanceTo(lastCaliper.EndPoint.Value.PointPx);

                // Physical units per pixel of the previous state. Example: a last caliper of 100
                // px at 5 gives 0.05. Dragging it to 300 px then sets the length to 300 × 0.05 =
                // 15, so the scale stays constant.
                var caliperCoefficient = _caliperLengths[cameraIndex].Value / initialCaliperLength;

                if (caliperVm.StartPoint == null
                    || caliperVm.EndPoint == null
                )
                {
                    throw new ArgumentNullException(nameof(caliperVm));
                }

                var currentCaliperLength
                    = caliperVm.StartPoint.Value.PointPx.DistanceTo(caliperVm.EndPoint.Value.PointPx);

                // A copy is stored instead of the edited instance, so later drags of the live
                // caliper do not move the reference.
                _lastValidCaliperLines[cameraIndex] = new Caliper2dViewModel
                {
                    StartPoint = caliperVm.StartPoint,
                    EndPoint = caliperVm.EndPoint,
                    Text = caliperVm.Text
                };

                // If this raises PropertyChanged, LengthVmOnPropertyChanged rewrites the caliper
                // label and refreshes the canvas.
                _caliperLengths[cameraIndex].Value = currentCaliperLength * caliperCoefficient;
            }
            else
            {
                // The rejected caliper is replaced in the observable list by a fresh copy of the
                // last accepted one, so bound views see a replace and redraw it.
                var last = _lastValidCaliperLines[cameraIndex];
                _caliperLines[cameraIndex] = new Caliper2dViewModel
                {
                    StartPoint = last.StartPoint,
                    EndPoint = last.EndPoint,
                    Text = last.Text
                };
            }
        }

        protected override void InitializeMarkers(
            IReadOnlyList<Size2I> aoiSizes,
            IReadOnlyList<IComputedCalibration> cameraModels,
            bool camerasIndependent
        )
        {
            // Clearing first keeps repeated calls from appending duplicate markers.
            // ClearCaliperLengths also detaches the length handlers.
            _coordinateLines.Clear();
            _caliperLines.Clear();
            _lastValidCaliperLines.Clear();
            ClearCaliperLengths();

            for (var cameraIndex = 0; cameraIndex < aoiSizes.Count; cameraIndex++)
            {
                var aoiSize = aoiSizes[cameraIndex];

                var coordAxisSize = GetCoordinateSystemAxisSize(aoiSize);
                var coordSystemVm = CreateCoordinateSystemVmForAoi(aoiSize, coordAxisSize, cameraIndex);
                _coordinateLines.Add(coordSystemVm);
                // The default caliper is horizontal across the middle third of the image. Example:
                // a 1200×900 area gives (400,450) to (800,450), which is 400 px.
                var startPoint = new Point2D(aoiSize.Width / 3.0, aoiSize.Height / 2.0);
                var endPoint = new Point2D(aoiSize.Width * 2.0 / 3.0, aoiSize.Height / 2.0);

                // The initial physical value equals the pixel distance, so the starting scale is
                // one unit per pixel.
                var lengthVm = new PhysicalLengthViewModel($"C{cameraIndex}",
                    startPoint.DistanceTo(endPoint),
                    LengthUnit);
                lengthVm.PropertyChanged += LengthVmOnPropertyChanged;

                _caliperLines.Add(
                    new Caliper2dViewModel
                    {
                        StartPoint = new CameraPointPx(cameraIndex, startPoint),
                        EndPoint = new CameraPointPx(cameraIndex, endPoint),
                        Text = lengthVm.GetCanvasString()
                    }
                );
                // A separate but identical instance serves as the first accepted baseline for
                // CommitCaliper.
                _lastValidCaliperLines.Add(
                    new Caliper2dViewModel
                    {
                        StartPoint = new CameraPointPx(cameraIndex, startPoint),
                        EndPoint = new CameraPointPx(cameraIndex, endPoint),
                        Text = lengthVm.GetCanvasString()
                    }
                );

                _caliperLengths.Add(lengthVm);
            }
        }

        protected override async Task<ICalibrationService> CreateCalibrationServiceAsync(
            IReadOnlyList<CameraInfoDto> cameraInfoDtos,
            CalibrationSettingsDto calibrationSettings,
            IReadOnlyList<IComputedCalibration> computedCameraModels
        )
        {
            var unit = calibrationSettings.GridInfo.UnitName;
            var getSimpleCalibrationServiceQuery
                = new CreateSimpleCalibrationService(cameraInfoDtos, computedCameraModels, unit, 0);

            // ConfigureAwait(true) resumes on the captured context, so the caller continues on the
            // thread that started the request.
            return await Mediator.Send(getSimpleCalibrationServiceQuery).ConfigureAwait(true);
        }

        /// <summary>
        /// Places the origin 10 px in from the bottom-left corner, with X pointing right and Y
        /// pointing up the image (decreasing row). Example: height 480 and axis 100 give Pt0
        /// (10,470), PtX (110,470) and PtY (10,370).
        /// </summary>
        private static CoordinateSystemViewModel CreateCoordinateSystemVmForAoi(
            Size2I imageSize,
            int axisSize,
            int cameraId
        )
        {
            var pt0 = new Point2D(10, imageSize.Height - 10);
            var ptX = new Point2D(10 + axisSize, imageSize.Height - 10);
            var ptY = new Point2D(10, imageSize.Height - 10 - axisSize);
            return new CoordinateSystemViewModel
            {
                Pt0 = new CameraPointPx(cameraId, pt0),
                PtX = new CameraPointPx(cameraId, ptX),
                PtY = new CameraPointPx(cameraId, ptY),
            };
        }

        /// <summary>
        /// Throws if the image canvas is not set yet. The length's index in CaliperLengths selects
        /// the caliper, which holds because both lists are built in parallel.
        /// </summary>
        private void LengthVmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            var physicalLengthVm = (PhysicalLengthViewModel)sender;
            var lengthIndex = CaliperLengths.IndexOf(physicalLengthVm);

            ((Caliper2dViewModel)_caliperLines[lengthIndex]).Text = physicalLengthVm.GetCanvasString();

            ImageCanvas.RefreshCanvas();
        }

        /// <summary>
        /// Handlers are detached before clearing so removed length view models no longer call back
        /// into this one.
        /// </summary>
        private void ClearCaliperLengths()
        {
            foreach (var physicalLengthVm in _caliperLengths)
            {
                physicalLengthVm.PropertyChanged -= LengthVmOnPropertyChanged;
            }

            _caliperLengths.Clear();
        }

        /// <summary>
        /// The base cleans up first. Then all marker lists are emptied and the length handlers are
        /// unhooked.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            _coordinateLines.Clear();
            _caliperLines.Clear();
            _lastValidCaliperLines.Clear();
            ClearCaliperLengths();
        }
    }
}
