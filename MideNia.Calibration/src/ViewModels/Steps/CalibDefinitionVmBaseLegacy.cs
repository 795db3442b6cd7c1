/*
 * Abstract base for a calibration-definition step view model. It holds the configuration step, the
 * length unit, per-camera AOI sizes and the calibration service, and raises change notifications
 * for binding. InitializeAsync stores the step, hands the cameras to the camera control and
 * records each camera's maximum resolution as its AOI size. It then sizes the canvas images, lets
 * the subclass create markers and finally awaits the subclass's calibration service. SetCanvas may
 * run before or after it, because both paths push the stored AOI sizes to whatever canvas exists.
 * RefreshOriginalCoordinateSystem loads overlay lines of an existing calibration, and Cleanup
 * returns the state to empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using MediatR;
using Utils.Logger;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps
{
    public abstract class CalibDefinitionVmBaseLegacy : ICalibDefinitionVmLegacy
    {
        protected const int OffsetCompensationFactor = 100;

        protected readonly IMediator Mediator;

        /// <summary>
        /// Only this class adds to or clears this list; outside code sees it through the read-only
        /// wrapper.
        /// </summary>
        private readonly ObservableCollection<ICoordinateSystemViewModel> _originalCoordinateLines = new ObservableCollection<ICoordinateSystemViewModel>();

        private bool _isActivated;
        private bool _isCanvasHidden;
        private ICalib2dConfigurationStepVmLegacy _calibConfigurationStep;
        private IImageCanvasView _imageCanvas;
        private ICalibrationService _calibrationService;
        private bool _isOriginalCoordinateSystemVisible;
        private bool _isOriginalCoordinateSystemAvailable;
        private string _originalCalibrationId;
        private string _lengthUnit;
        /// <summary>
        /// Maximum resolution of each selected camera, in camera-index order; null before
        /// InitializeAsync and after Cleanup, which IsCameraPointValid and CameraCount depend on.
        /// </summary>
        private Size2I[] _aoiSizes;

        protected CalibDefinitionVmBaseLegacy(IMediator mediator, ICameraControlViewModel cameraControlViewModel, IDeviceControlViewModel deviceControlViewModel)
        {
            Mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

            // The wrapper is created once over the private list, so bindings to it stay valid
            // through every Clear and Add.
            OriginalCoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_originalCoordinateLines);

            CameraControlViewModel = cameraControlViewModel;
            // Both controls are optional; every use in this class tolerates null.
            if (CameraControlViewModel != null)
                CameraControlViewModel.IsAoiSelectionVisible = false;

            DeviceControlViewModel = deviceControlViewModel;
            if (DeviceControlViewModel != null)
                DeviceControlViewModel.IsSynchronizationControlAvailable = true;

            // The canvas is hidden while the notification reports an open modal dialog and shown
            // again when it reports none.
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(nx => IsCanvasHidden = nx.AnyModalDialogOpen);
        }

        public string LengthUnit
        {
            get { return _lengthUnit; }
            private set
            {
                // Ordinal comparison, so only an exact text change raises a notification.
                if (string.Equals(_lengthUnit, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _lengthUnit = value;
                OnPropertyChanged(nameof(LengthUnit));
            }
        }

        protected string OriginalCalibrationId
        {
            get { return _originalCalibrationId; }
            private set
            {
                if (string.Equals(_originalCalibrationId, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _originalCalibrationId = value;
                OnPropertyChanged(nameof(OriginalCalibrationId));
            }
        }

        protected ICalib2dConfigurationStepVmLegacy CalibConfigurationStep
        {
            get { return _calibConfigurationStep; }
            private set
            {
                // IsModificationOfExisting is derived from the step, so it is announced together
                // with the step itself.
                if (Equals(_calibConfigurationStep, value)) return;
                _calibConfigurationStep = value;
                OnPropertyChanged(nameof(IsModificationOfExisting));
                OnPropertyChanged(nameof(CalibConfigurationStep));
            }
        }

        public ICameraControlViewModel CameraControlViewModel { get; }

        public IDeviceControlViewModel DeviceControlViewModel { get; }

        /// <summary>
        /// Built anew on each access and may hold null entries, because either control can be
        /// absent.
        /// </summary>
        private IReadOnlyList<IActivatableViewModel> ActivatableViewModels => new IActivatableViewModel[] { CameraControlViewModel, DeviceControlViewModel };

        public abstract bool ConfirmDiscard { get; }

        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> OriginalCoordinateLines { get; }

        public bool IsCanvasHidden
        {
            get { return _isCanvasHidden; }
            private set
            {
                if (_isCanvasHidden == value) return;
                _isCanvasHidden = value;
                OnPropertyChanged(nameof(IsCanvasHidden));
            }
        }

        public bool IsOriginalCoordinateSystemAvailable
        {
            get { return _isOriginalCoordinateSystemAvailable; }
            private set
            {
                if (_isOriginalCoordinateSystemAvailable == value) return;
                _isOriginalCoordinateSystemAvailable = value;
                OnPropertyChanged(nameof(IsOriginalCoordinateSystemAvailable));
            }
        }

        public bool IsOriginalCoordinateSystemVisible
        {
            get { return _isOriginalCoordinateSystemVisible; }
            set
            {
                if (_isOriginalCoordinateSystemVisible == value) return;
                _isOriginalCoordinateSystemVisible = value;
                OnPropertyChanged(nameof(IsOriginalCoordinateSystemVisible));
            }
        }

        /// <summary>
        /// False when no step is set, for example after Cleanup.
        /// </summary>
        public bool IsModificationOfExisting => CalibConfigurationStep?.IsModificationOfExisting == true;

        public bool IsActivated
        {
            get { return _isActivated; }
            set
            {
                if (_isActivated == value) return;
                _isActivated = value;
                OnPropertyChanged(nameof(IsActivated));
            }
        }

        public ICalibrationService CalibrationService
        {
            get { return _calibrationService; }
            private set
            {
                if (Equals(_calibrationService, value))
                {
                    return;
                }

                _calibrationService = value;
                OnPropertyChanged(nameof(CalibrationService));
            }
        }

        public IImageCanvasView ImageCanvas
        {
            get { return _imageCanvas; }
            private set
            {
                if (Equals(_imageCanvas, value)) return;
                _imageCanvas = value;
                OnPropertyChanged(nameof(ImageCanvas));
            }
        }

        /// <summary>
        /// Throws on null. If InitializeAsync has already recorded AOI sizes, the new canvas is
        /// sized at once; otherwise InitializeAsync sizes it later.
        /// </summary>
        public virtual void SetCanvas(IImageCanvasView imageCanvas)
        {
            ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));
            if (_aoiSizes != null)
                ImageCanvas.InitializeImages(_aoiSizes);
        }

        public virtual async Task InitializeAsync(ICalib2dConfigurationStepVmLegacy configurationStep, IReadOnlyList<IComputedCameraModel> cameraModels, string originalCalibrationId)
        {
            CalibConfigurationStep = configurationStep ?? throw new ArgumentNullException(nameof(configurationStep));
            OriginalCalibrationId = originalCalibrationId;

            // Throws when no camera info is selected; by then the step and original calibration id
            // are already stored.
            var cameraInfoDtos = configurationStep.SelectedCameraInfo ?? throw new System.NullReferenceException(nameof(configurationStep.SelectedCameraInfo));
            LengthUnit = configurationStep.LengthUnit;

            CameraControlViewModel?.SetAvailableCameras(cameraInfoDtos);
            // For example, cameras of 2448x2048 and 1920x1200 give two AOI sizes in that order, so
            // the array index equals the camera index.
            _aoiSizes = cameraInfoDtos.Select(o => o.MaxResolutionPx).ToArray();
            ImageCanvas?.InitializeImages(_aoiSizes);

            // Markers are created before the service is awaited, so a subclass's InitializeMarkers
            // cannot rely on CalibrationService.
            InitializeMarkers(_aoiSizes);

            var settings = configurationStep.GetCalibrationSettings();
            // ConfigureAwait(true) resumes on the captured context, so the property notifications
            // that follow are raised there.
            var calibrationService = await CreateCalibrationServiceAsync(cameraInfoDtos, settings, cameraModels).ConfigureAwait(true);
            CalibrationService = calibrationService;
            // Raised again after the await so bindings reread it even when the step object did not
            // change.
            OnPropertyChanged(nameof(IsModificationOfExisting));
        }

        protected abstract void InitializeMarkers(IReadOnlyList<Size2I> aoiSizes);

        protected abstract Task<ICalibrationService> CreateCalibrationServiceAsync(IReadOnlyList<CameraInfoDto> cameraInfoDtos, CalibrationSettingsDto calibrationSettings, IReadOnlyList<IComputedCameraModel> computedCameraModels);

        public async Task OnActivateAsync()
        {
            // Either entry may be null, since both controls are optional.
            await ActivatableViewModels.ActivateAllNullableAsync().ConfigureAwait(true);
        }

        public async Task OnDeactivateAsync() => await ActivatableViewModels.DeactivateAllNullableAsync().ConfigureAwait(true);

        protected async Task RefreshOriginalCoordinateSystem()
        {
            // Requires InitializeAsync to have set the step; the exception names the property, not
            // an argument.
            if (CalibConfigurationStep == null) throw new ArgumentNullException(nameof(CalibConfigurationStep));

            // Cleared first so lines from an earlier refresh never remain. When the step is not a
            // modification, the list stays empty and availability becomes false.
            _originalCoordinateLines.Clear();
            if (CalibConfigurationStep.IsModificationOfExisting)
            {
                if (OriginalCalibrationId == null) throw new ArgumentNullException(nameof(OriginalCalibrationId));
                // Requires an original calibration id; the returned list is mapped to overlay view
                // models below.
                var query = new GetCoordinateSystems2dForFile(OriginalCalibrationId, 0.0M, null);
                AddCoordinateSystems(await Mediator.Send(query).ConfigureAwait(true), _originalCoordinateLines);
            }

            IsOriginalCoordinateSystemAvailable = _originalCoordinateLines.Count > 0;
            // Visibility is switched on even when no lines are available.
            IsOriginalCoordinateSystemVisible = true;
        }

        protected static void AddCoordinateSystems(IReadOnlyList<CoordinateSystemPointsDto> grids, ICollection<ICoordinateSystemViewModel> overlay)
        {
            for (var cameraIndex = 0; cameraIndex < grids.Count; cameraIndex++)
            {
                // Null entries are skipped, but cameraIndex still counts them, so each overlay
                // keeps its own camera's index; for example, grids [null, g1] give one view model
                // with index 1.
                if (grids[cameraIndex] is CoordinateSystemPointsDto gridForCamera)
                {
                    overlay.Add(new CoordinateSystemViewModel(gridForCamera, cameraIndex));
                }
            }
        }

        /// <summary>
        /// One third of the shorter side, using integer division; for example, 1920x1200 gives 1200
        /// / 3 = 400.
        /// </summary>
        protected static int GetCoordinateSystemAxisSize(Size2I aoiSize) => Math.Min(aoiSize.Width, aoiSize.Height) / 3;

        /// <summary>
        /// Returns false for a missing point, before AOI sizes exist, or when the point belongs to
        /// a different camera than intended.
        /// </summary>
        protected bool IsCameraPointValid(CameraPointPx? cameraPoint, int intendedCameraIndex)
        {
            if (!cameraPoint.HasValue || _aoiSizes == null) return false;
            var pointCameraIndex = cameraPoint.Value.CameraIndex;
            var pointPx = cameraPoint.Value.PointPx;
            // The camera-index check comes first, so the AOI array is indexed only when the
            // point's index equals the intended one.
            return pointCameraIndex == intendedCameraIndex && _aoiSizes[pointCameraIndex].Contains(pointPx, 0.5);
        }

        /// <summary>
        /// Throws InvalidOperationException before InitializeAsync and after Cleanup.
        /// </summary>
        protected int CameraCount => (_aoiSizes ?? throw new InvalidOperationException("AOI sizes must be initialized.")).Length;

        /// <summary>
        /// Clearing the step also raises IsModificationOfExisting. The canvas reference is kept but
        /// given an empty image list, so a later InitializeAsync can resize it without another
        /// SetCanvas.
        /// </summary>
        public virtual void Cleanup()
        {
            CalibConfigurationStep = null;
            OriginalCalibrationId = null;
            LengthUnit = null;
            _aoiSizes = null;
            ImageCanvas?.InitializeImages(Array.Empty<Size2I>());
            ImageCanvas?.ResetToolbarToDefault();
            CameraControlViewModel?.Cleanup();
            CalibrationService = null;
            _originalCoordinateLines.Clear();
            IsOriginalCoordinateSystemAvailable = false;
            IsOriginalCoordinateSystemVisible = false;
        }

        public event EventHandler ErrorsChanged;

        protected void FireErrorsChanged()
        {
            // Copied to a local so that a handler unsubscribing between the null check and the
            // call cannot cause a null invocation.
            var localHandler = ErrorsChanged;
            localHandler?.Invoke(this, EventArgs.Empty);
        }

        public abstract string GetValidationErrors();

        #region INotifyPropertyChanged implementation.

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
        }

        #endregion

        protected static readonly ILogger Log = LogManager.GetLogger(typeof(CalibDefinitionVmBaseLegacy));
    }
}
