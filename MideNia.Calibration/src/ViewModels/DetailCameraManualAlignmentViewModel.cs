using System.Collections.ObjectModel;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Queries;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using MediatR;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels
{
    /// <summary>
    ///     View model for detail cameras arrangement with scene camera using manually placed coordinate systems.
    /// </summary>
    public class DetailCameraManualAlignmentViewModel : IDetailCameraAlignmentModeViewModel, INotifyPropertyChanged
    {
        #region Private members

        private const int SceneCameraIndex = 0;

        private readonly IMediator _mediator;
        private readonly ObservableCollection<ICoordinateSystemViewModel> _detailCoordinateSystems;
        private readonly ObservableCollection<ICoordinateSystemViewModel> _sceneCoordinateSystems;
        private Size2I? _sceneCamImageSize;
        private IReadOnlyList<Size2I>? _detailCamImageSizes;
        private IDetailCameraAlignmentService2D? _alignmentService;
        private bool calibrationComputed;
        #endregion
        #region Constructors

        public DetailCameraManualAlignmentViewModel(
            IMediator mediator,
            ObservableCollection<ICoordinateSystemViewModel> sceneCoordinateSystems,
            ObservableCollection<ICoordinateSystemViewModel> detailCoordinateSystems)
        {
            _mediator = mediator;
            _detailCoordinateSystems = detailCoordinateSystems;
            _sceneCoordinateSystems = sceneCoordinateSystems;
        }

        #endregion
        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion
        #region Properties

        /// <summary>
        /// Gets a value whether the calibration is computed.
        /// </summary>
        public bool CalibrationComputed
        {
            get => calibrationComputed;
            private set
            {
                if (calibrationComputed == value)
                {
                    return;
                }
                calibrationComputed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets whether this ViewModel has errors.
        /// </summary>
        public bool HasErrors => false;

        /// <summary>
        /// Gets an error message to present to the user.
        /// Null or whitespace indicates no error (see <see cref="HasErrors"/>).
        /// </summary>
        public string? ErrorMessage => null;
    
        #endregion
        #region Public methods

        /// <summary>
        /// Function loads the view model of this <see cref="DetailCameraManualAlignmentViewModel"/>.
        /// </summary>
        /// <param name="imageCanvas">Not used.</param>
        /// <param name="alignmentService">Alignment service, to perform detection.</param>
        public async Task InitializeAsync(IImageCanvasView imageCanvas, IDetailCameraAlignmentService2D alignmentService)
        {
            _alignmentService = alignmentService;
            // The AoI list must contain the scene camera at index 0, followed by one entry per
            // detail camera. An empty list makes aoIs[0] throw.
            var aoIs = await _mediator.Send(new GetCameraAoIs()); // first area of interest is the scene camera

            _sceneCamImageSize = aoIs[SceneCameraIndex].Size;
            // Detail sizes are re-indexed from 0. Detail camera k therefore uses
            // _detailCamImageSizes[k] and position k in _detailCoordinateSystems.
            _detailCamImageSizes = aoIs.Where((_, i) => i != SceneCameraIndex).Select(aoi => aoi.Size).ToList();
            InitializeMarkers(aoIs);
        }

        /// <summary>
        /// Function returns computed calibration data (2D) of all detail-cameras.
        /// </summary>
        /// <param name="excludeSceneCamera">Whether to exclude the scene camera from the collection.</param>
        /// <returns>Collection of <see cref="IComputedCalibration2D"/>.</returns>
        public IReadOnlyList<IComputedCalibration2D> GetComputedCalibrations(bool excludeSceneCamera)
        {
            // This becomes true after the first valid commit of any single coordinate system. It
            // does not mean every camera has been committed.
            if (!CalibrationComputed)
            {
                throw new InvalidOperationException("Calibrations have not been computed.");
            }
            if (_alignmentService is null)
            {
                throw new InvalidOperationException("Alignment service is not initialized.");
            }
            var sceneCsDtos = ConvertToDtos(_sceneCoordinateSystems);
            var detailCsDtos = ConvertToDtos(_detailCoordinateSystems);

            // The result is recomputed from the current marker positions on every call and is not
            // cached.
            var result = _alignmentService.AlignDetailCamerasManually(SceneCameraIndex, sceneCsDtos, detailCsDtos);
            if (excludeSceneCamera)
            {
                result = result.Where((_, i) => i != SceneCameraIndex).ToList();
            }

            return result;
        }

        /// <summary>
        /// Function commits the changes of the passed coordinate system.
        /// The new values are stored and the commit succeeds when they are valid, otherwise
        /// they are restored to the last valid ones.
        /// </summary>
        /// <param name="coordinateSystemVm">Coordinate system view model to commit.</param>
        /// <param name="isSceneCamera">Whether this coordinate system belongs to the scene camera.</param>
        public void CommitCoordinateSystem(CoordinateSystemViewModel coordinateSystemVm, bool isSceneCamera)
        {
            if (_sceneCamImageSize is not null && _detailCamImageSizes is not null)
            {
                // A scene point is checked against a one-element size list at index 0. A detail
                // point is checked at the marker's position in the detail collection, which is -1
                // when the view model is not in that collection.
                var imageSizes = isSceneCamera ? [_sceneCamImageSize.Value] : _detailCamImageSizes;
                var detailCameraIndex = isSceneCamera ? SceneCameraIndex : _detailCoordinateSystems.IndexOf(coordinateSystemVm);
                if (CalibrationUtils.IsCameraPointValid(coordinateSystemVm.Pt0, detailCameraIndex, imageSizes) && CalibrationUtils.IsCameraPointValid(coordinateSystemVm.PtX, detailCameraIndex, imageSizes))
                {
                    // The stored points become the last valid state that RestoreAllPoints returns
                    // to when a later commit fails.
                    coordinateSystemVm.StoreAllPoints();
                    CalibrationComputed = true;
                }
                else
                {
                    coordinateSystemVm.RestoreAllPoints();
                }
            }
            else
            {
                // CommitCoordinateSystem requires InitializeAsync to have completed, and throws
                // after Cleanup.
                throw new InvalidOperationException("Camera image sizes are not initialized.");
            }
        }

        #region Private methods
        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Initialize the markers with given detail camera AoIs.
        /// </summary>
        /// <param name="cameraAoIs">Area of interests of scene camera and detail cameras.</param>
        private void InitializeMarkers(IList<Rectangle2I> cameraAoIs)
        {
            // At least two AoIs are required. With only the scene camera, detailCameraCount is 0
            // and the divisions below throw DivideByZeroException.
            var detailCameraCount = cameraAoIs.Count - 1;

            // estimate default axes lengths by using the area of interest (scene and detail camera are using the same size)
            var sceneImageSize = cameraAoIs[SceneCameraIndex].Size;
            // The scene image is split into equal vertical strips, one per detail camera, using
            // integer division. For example, a width of 3000 with 3 cameras gives strips 1000
            // wide.
            var sceneCamAoISize = new Size2I(sceneImageSize.Width / detailCameraCount, sceneImageSize.Height);
            // The strip is divided by the camera count a second time. For example, a 1000×2000
            // strip with 3 cameras gives Min(333, 666) / 3 = 111.
            var sceneAxisSize = Math.Min(sceneCamAoISize.Width / detailCameraCount, sceneCamAoISize.Height / detailCameraCount) / 3;

            // add markers as coordinate system for each camera
            for (var detailCameraIndex = 0; detailCameraIndex < detailCameraCount; detailCameraIndex++)
            {
                // detail coordinate system based on AoI
                var imageAoi = cameraAoIs[detailCameraIndex + 1];
                // One third of the shorter AoI side. For example, 1920×1080 gives 360.
                var axisSize = Math.Min(imageAoi.Width, imageAoi.Height) / 3;
                var coordinateSystem = GetCsForCamera(imageAoi, axisSize, detailCameraIndex);
                // The detail and scene markers share this text so that each pair can be identified
                // on screen.
                coordinateSystem.TextPt0 = $"C{detailCameraIndex}";
                _detailCoordinateSystems.Add(coordinateSystem);

                // scene coordinate system based on estimated area of interest
                var sceneCameraPosition = new Point2I(sceneCamAoISize.Width * detailCameraIndex, 0);
                var sceneAoi = new Rectangle2I(sceneCameraPosition, sceneCamAoISize);
                // Every scene marker gets camera index 0. Its strip only sets the initial
                // position.
                var sceneCameraCoordinateSystem = GetCsForCamera(sceneAoi, sceneAxisSize, SceneCameraIndex);
                sceneCameraCoordinateSystem.TextPt0 = coordinateSystem.TextPt0;
                _sceneCoordinateSystems.Add(sceneCameraCoordinateSystem);
            }
        }

        /// <summary>
        /// Estimates the axis system for the passed camera.
        /// </summary>
        /// <param name="imageAoi">Area of interest on the bitmap.</param>
        /// <param name="axisSize">Initial size of axis system.</param>
        /// <param name="cameraIndex">Camera index.</param>
        /// <returns>Initial axis CS.</returns>
        private static CoordinateSystemViewModel GetCsForCamera(Rectangle2I imageAoi, int axisSize, int cameraIndex)
        {
            // common point based on size
            var point0 = new Point2D(
                imageAoi.X + imageAoi.Width * 0.5 - axisSize * 0.5,
                imageAoi.Y + imageAoi.Height * 0.5 - axisSize * 0.5);

            // The Y point is placed above point 0 because image y grows downward, which keeps the
            // axes right-handed on screen. For example, AoI (0, 0, 1000, 1000) with axis 100 gives
            // Pt0 (450, 450), PtX (550, 450) and PtY (450, 350), so the axes are centred in the
            // AoI.
            var pointX = new Point2D(point0.X + axisSize, point0.Y);
            var pointY = new Point2D(point0.X, point0.Y - axisSize);

            return new CoordinateSystemViewModel(point0, pointX, pointY, cameraIndex);
        }

        /// <summary>
        ///     Converts the specified <paramref name="csVms"/> to <see cref="CoordinateSystemPointsDto"/>.
        /// </summary>
        /// <param name="csVms">Coordinate systems.</param>
        /// <returns>List of <see cref="CoordinateSystemPointsDto"/>.</returns>
        private static List<CoordinateSystemPointsDto> ConvertToDtos(IReadOnlyList<ICoordinateSystemViewModel> csVms)
            => csVms.Select(vm => new CoordinateSystemPointsDto
            {
                ImagePt0Px = vm.Pt0.Value.PointPx,
                ImagePtXPx = vm.PtX.Value.PointPx
            }).ToList();

        /// <summary>
        /// Function cleans up the <see cref="DetailCameraManualAlignmentViewModel"/>.
        /// </summary>
        public void Cleanup()
        {
            // InitializeMarkers only adds markers, so these collections must be cleared before the
            // next InitializeAsync, or markers would be duplicated.
            _sceneCoordinateSystems.Clear();
            _detailCoordinateSystems.Clear();
            CalibrationComputed = false;
            _detailCamImageSizes = null;
            _sceneCamImageSize = null;
        }
        #endregion
        #endregion
    }
}
