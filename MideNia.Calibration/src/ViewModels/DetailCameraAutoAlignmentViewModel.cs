using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using GalriNor.Types;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using Prism.Commands;
using Prism.Mvvm;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Utils.Logger;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.ViewModels.Dialogs.Common;
using WpfCanvas.Overlays.Markers.ViewModels;
using MideNia.Calibration.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Wpf.Ui;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;

namespace MideNia.Calibration.ViewModels
{
    /// <summary>
    ///     View model for detail cameras arrangement with scene camera using image based algorithm and scene environment.
    /// </summary>
    [SuppressMessage("Maintainability", "CA1508:Avoid dead conditional code", Justification = "Can not be dead code, since view and view model are loaded lazy.")]
    public class DetailCameraAutoAlignmentViewModel : IDetailCameraAlignmentModeViewModel, INotifyPropertyChanged
    {
        #region Private members

        /// <summary>
        /// Index 0 of the camera list, and of the computed calibrations, is the scene camera.
        /// Detail cameras follow it, starting at 1.
        /// </summary>
        private const int SceneCameraIndex = 0;

        private readonly IDialogService _dialogService;
        private readonly ObservableCollection<IPolygonMarkerViewModel> _estimatedPolygons;
        private readonly ObservableCollection<IPointCloudViewModel> _sceneFeaturePoints;
        private readonly ObservableCollection<IPointCloudViewModel> _cameraFeaturePoints;
        private readonly ObservableCollection<IPointMarkerViewModel> _scenePointLabels;
        private readonly ObservableCollection<IPointMarkerViewModel> _detailPointLabel;
        private IDetailCameraAlignmentService2D? _alignmentService;
        private IImageCanvasView? _imageCanvas;
        private bool isActivated;
        private IReadOnlyList<IComputedCalibration2D>? computedCalibrations;
        private string? errorMessage;
        private double downscaleFactor;
        private double hessianThreshold;
        private double maxReProjectionError;

        private static readonly ILogger Log = LogManager.GetLogger(typeof(DetailCameraAutoAlignmentViewModel));

        #endregion
        #region Constructors

        public DetailCameraAutoAlignmentViewModel(
            IDialogService dialogService,
            ObservableCollection<IPolygonMarkerViewModel> estimatedPolygons,
            ObservableCollection<IPointCloudViewModel> sceneFeaturePoints,
            ObservableCollection<IPointCloudViewModel> cameraFeaturePoints,
            ObservableCollection<IPointMarkerViewModel> scenePointLabels,
            ObservableCollection<IPointMarkerViewModel> detailPointLabel)
        {
            _dialogService = dialogService;
            _estimatedPolygons = estimatedPolygons;
            _sceneFeaturePoints = sceneFeaturePoints;
            _cameraFeaturePoints = cameraFeaturePoints;
            _scenePointLabels = scenePointLabels;
            _detailPointLabel = detailPointLabel;

            // DetectAsync is started without being awaited, so WithLogger is where failures in it
            // get logged. ObservesProperty re-evaluates CanExecute whenever IsActivated changes,
            // so the command is only usable between InitializeAsync and Cleanup.
            DetectCommand = new DelegateCommand(() => DetectAsync().WithLogger(Log), () => IsActivated).ObservesProperty(() => IsActivated);
        }

        #endregion
        #region Events

        /// <summary>
        ///     Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion
        #region Properties

        /// <summary>
        ///     Gets or sets whether this view model is configured.
        /// </summary>
        private bool IsActivated
        {
            get => isActivated;
            set
            {
                if (isActivated == value)
                {
                    return;
                }
                isActivated = value;
                OnPropertyChanged();
                // Prism command does update the CanExecute() when subscribed to this property (ObservesProperty())!
            }
        }

        /// <summary>
        ///     Gets the command to start the detection process.
        /// </summary>
        public ICommand DetectCommand { get; }

        /// <summary>
        ///     Gets info about the matches between the camera and the detail cameras.
        /// </summary>
        public ObservableCollection<DetailCameraMatchInfoDto> DetailCameraMatchInfos { get; } = new();

        /// <summary>
        ///     Gets or sets the calibration computed.
        /// </summary>
        private IReadOnlyList<IComputedCalibration2D>? ComputedCalibrations
        {
            get => computedCalibrations;

            set
            {
                // Lists are compared by reference here, so assigning a new result list always
                // raises the change notifications, even if its contents are equal.
                if (Equals(computedCalibrations, value))
                {
                    return;
                }
                computedCalibrations = value;
                OnPropertyChanged();
                // CalibrationComputed is derived from this value and has no setter of its own, so
                // it must be notified here.
                OnPropertyChanged(nameof(CalibrationComputed));
            }
        }

        /// <summary>
        ///     Gets or sets a value whether the calibration is computed.
        /// </summary>
        public bool CalibrationComputed => ComputedCalibrations is not null;

        /// <summary>
        ///     Gets or sets a value whether this ViewModel has errors.
        /// </summary>
        public bool HasErrors => !string.IsNullOrWhiteSpace(ErrorMessage);

        /// <summary>
        ///     Gets or sets an error message to present to the user.
        /// </summary>
        public string? ErrorMessage
        {
            get => errorMessage;
            private set
            {
                if (string.Equals(errorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                errorMessage = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        /// <summary>
        ///     Gets or sets a downscale factor to increase detection speed.
        /// </summary>
        public double DownscaleFactor
        {
            get => downscaleFactor;
            set
            {
                if (downscaleFactor == value)
                {
                    return;
                }
                downscaleFactor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Gets or sets a hessian threshold for feature detection.
        /// </summary>
        public double HessianThreshold
        {
            get => hessianThreshold;
            set
            {
                if (hessianThreshold == value)
                {
                    return;
                }
                hessianThreshold = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Gets or sets max reprojection error for feature detection filtering.
        /// </summary>
        public double MaxReProjectionError
        {
            get => maxReProjectionError;
            set
            {
                if (maxReProjectionError == value)
                {
                    return;
                }
                maxReProjectionError = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Public methods

        /// <summary>
        ///     Function loads the view model of this <see cref="DetailCameraAutoAlignmentViewModel"/>.
        /// </summary>
        /// <param name="imageCanvas">Image canvas, to show the progress.</param>
        /// <param name="alignmentService">Alignment service, to perform detection.</param>
        public Task InitializeAsync(IImageCanvasView imageCanvas, IDetailCameraAlignmentService2D alignmentService)
        {
            _imageCanvas = imageCanvas;
            _alignmentService = alignmentService;

            SetDetectionOptions();

            IsActivated = true;
            return Task.CompletedTask;
        }

        /// <summary>
        ///     Function cleans up the <see cref="DetailCameraAutoAlignmentViewModel"/>.
        /// </summary>
        public void Cleanup()
        {
            ClearAll();
            IsActivated = false;
            _imageCanvas = null;
        }

        /// <summary>
        ///     Function returns computed calibration data (2D) of all detail-cameras.
        /// </summary>
        /// <param name="excludeSceneCamera">Whether to exclude the scene camera from the collection.</param>
        /// <returns>Collection of <see cref="IComputedCalibration2D"/>.</returns>
        public IReadOnlyList<IComputedCalibration2D> GetComputedCalibrations(bool excludeSceneCamera)
        {
            // Throws before the first successful detection, and also after ClearAll, which every
            // new detection run and Cleanup call.
            if (ComputedCalibrations is null)
            {
                throw new InvalidOperationException("Calibrations have not been computed.");
            }

            var result = ComputedCalibrations;
            if (excludeSceneCamera)
            {
                // Drops only the element at index 0, so the remaining items shift down by one. For
                // example, 4 calibrations become 3, and detail camera 1 ends up at index 0.
                result = result.Where((_, i) => i != SceneCameraIndex).ToList();
            }
            return result;
        }
        #endregion
        #region Private members

        /// <summary>
        ///     Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        ///     Clears all data from view model.
        /// </summary>
        private void ClearAll()
        {
            // Clears the calibration first so that CalibrationComputed is already false while the
            // overlays are being emptied. This also wipes any DownscaleFactor warning that
            // SetDetectionOptions set.
            ComputedCalibrations = null;
            _estimatedPolygons.Clear();
            _sceneFeaturePoints.Clear();
            _cameraFeaturePoints.Clear();
            _scenePointLabels.Clear();
            _detailPointLabel.Clear();
            DetailCameraMatchInfos.Clear();
            ErrorMessage = null;
        }

        /// <summary>
        ///     Function initializes the detection options
        /// </summary>
        private void SetDetectionOptions()
        {
            if (_alignmentService is null)
            {
                throw new InvalidOperationException("Calibration service must be initialized.");
            }

            // This fallback is kept only when the estimation throws. In that case the same text is
            // logged and shown to the user through ErrorMessage.
            var defaultDownscaleFactor = 3.0;
            try
            {
                // Use 0 as SceneCameraIndex, since the scene camera is used for the estimation
                defaultDownscaleFactor = _alignmentService.EstimateDownscaleFactor(SceneCameraIndex);
            }
            catch (Exception ex)
            {
                var message = $"Failed to determine the DownscaleFactor, using the default of `{defaultDownscaleFactor}`.";
                Log.Warn(message, ex);
                ErrorMessage = message;
            }

            DownscaleFactor = defaultDownscaleFactor;
            // These are fixed defaults. Every InitializeAsync overwrites any values the user
            // edited earlier.
            HessianThreshold = 100.0;
            MaxReProjectionError = 9.0;
        }

        /// <summary>
        ///     Function detects matching features asynchronous and
        ///     show the progress dialog while running.
        /// </summary>
        private async Task DetectAsync()
        {
            if (_alignmentService is null)
            {
                throw new InvalidOperationException("Calibration service must be initialized.");
            }

            if (_imageCanvas is null)
            {
                throw new InvalidOperationException("Image canvas must be initialized.");
            }

            // Earlier results are removed before matching starts, so a failed run leaves no
            // calibration and CalibrationComputed stays false.
            ClearAll();
            // The wait cursor is reset in finally, so it is cleared on both success and failure.
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                var options = GetDetectionOptions();

                DetailCameraAlignmentResultDto alignmentResult;
                // Use 0 as SceneCameraIndex, since the scene camera is used for the estimation
                using (IProgressDialog progressDialog = _dialogService.ShowProgressDialog(Strings.CameraAlignmentDetectionInProgress))
                {
                    // The service reports progress as a percentage, so the dialog range is 0 to
                    // 100.
                    progressDialog.Min = 0;
                    progressDialog.Max = 100;
                    // Progress<int> posts to the context it was created on. Because it is created
                    // here, the dialog value is updated on the UI thread.
                    var progress = new Progress<int>(percent => progressDialog.Value = percent);
                    // Awaiting inside the using block keeps the dialog open until matching
                    // completes or throws, and disposes it in both cases.
                    alignmentResult = await _alignmentService.MatchCameraImagesAsync(SceneCameraIndex, options, progress);
                }
                ComputedCalibrations = alignmentResult.Calibrations;

                // A position in MatchInfos is taken as the canvas camera index of that detail
                // camera.
                for (var canvasDetailCameraIndex = 0; canvasDetailCameraIndex < alignmentResult.MatchInfos.Count; ++canvasDetailCameraIndex)
                {
                    var match = alignmentResult.MatchInfos[canvasDetailCameraIndex];
                    // A null entry means that camera gets no overlay. The overlay collections then
                    // no longer line up one-to-one with camera indices.
                    if (match is not null)
                    {
                        ShowMatchingFeaturePointsAndCameraPolygon(canvasDetailCameraIndex, match);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is shown to the user and not rethrown, so the canvas below is
                // still refreshed after a failed run.
                await Log.DialogTaskExceptionAsync(ex, _dialogService);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            _imageCanvas.RefreshCanvas();
        }

        /// <summary>
        ///     Function converts match and camera polygon into canvas points.
        /// </summary>
        /// <param name="canvasDetailCameraIndex">Canvas camera index.</param>
        /// <param name="match">Detected match.</param>
        private void ShowMatchingFeaturePointsAndCameraPolygon(int canvasDetailCameraIndex, DetailCameraMatchInfoDto match)
        {
            // convert match points into canvas points (scene camera points + detail camera points)
            var scenePoints = match.ScenePointsPx.Select(p => new CameraPointPx(SceneCameraIndex, p)).ToList();
            // Both clouds are given the same inlier mask, so scene and detail points must be
            // paired by position and have equal counts.
            var detailPoint = match.DetailPointsPx.Select(p => new CameraPointPx(canvasDetailCameraIndex, p)).ToList();
            var inlierMask = match.InlierMask;
            _sceneFeaturePoints.Add(new PointCloudViewModel(scenePoints, inlierMask));
            _cameraFeaturePoints.Add(new PointCloudViewModel(detailPoint, inlierMask));

            // convert camera polygon into canvas polygon (only scene camera has label)
            var polygonMarker = new PolygonMarkerViewModel(match.CameraId);
            // Null vertices are dropped. The polygon can therefore have fewer vertices than the
            // service returned, or none at all.
            var polygonPath = match.SceneCameraPolygonPx.GetNonNullItems();
            polygonMarker.SetVertices(SceneCameraIndex, polygonPath);
            _estimatedPolygons.Add(polygonMarker);

            // The scene label and the match info are added only when at least one vertex remains,
            // so DetailCameraMatchInfos can hold fewer entries than _estimatedPolygons.
            if (polygonPath.Count > 0)
            {
                var point = new CameraPointPx(SceneCameraIndex, polygonPath[0]);
                _scenePointLabels.Add(new GridPointViewModel(point, match.CameraId));
                DetailCameraMatchInfos.Add(match);
            }

            // create detail camera point label
            var detailPointPx = new CameraPointPx(canvasDetailCameraIndex, new Point2D(5, 5));
            _detailPointLabel.Add(new GridPointViewModel(detailPointPx, match.CameraId));
        }

        /// <summary>
        ///     Functions gets the dto for the detection options.
        /// </summary>
        private DetailCameraAlignmentOptionsDto GetDetectionOptions()
            => new DetailCameraAlignmentOptionsDto
            {
                DownscaleFactor = DownscaleFactor,
                HessianThreshold = HessianThreshold,
                MaxReProjectionErrorPx = MaxReProjectionError,
            };
        #endregion
    }
}
