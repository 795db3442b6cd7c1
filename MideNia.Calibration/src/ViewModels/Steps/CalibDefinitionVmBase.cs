/*
 * Base for calibration-definition step view models. InitializeAsync takes the configuration step
 * and reads its length unit and the maximum resolution of each camera as AOI sizes. It then sizes
 * the canvas images, lets the subclass build its markers, and finally awaits the subclass's
 * calibration-service factory. SetCanvas may arrive before or after initialization, and both paths
 * push the AOI sizes to the canvas. RefreshOriginalCoordinateSystem needs initialization to have
 * run. For an existing calibration, it asks the mediator for grid coordinate systems and turns
 * them into overlay items. Cleanup resets the shared state to empty.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Canvas;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration;
using MediatR;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using Utils.Logger;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps
{
    public abstract class CalibDefinitionVmBase : ICalibDefinitionVm
    {
        #region Protected Constants and Fields

        protected const int OffsetCompensationFactor = 100; // Margin for marker visibility in pixels.
        protected readonly IMediator Mediator;

        #endregion Protected Constants and Fields

        #region Private Fields

        private readonly ObservableCollection<ICoordinateSystemViewModel> _originalCoordinateLines = new();
        /// <summary>
        /// Null before InitializeAsync and an empty array after Cleanup. Entry i is the maximum
        /// resolution of camera i, so the camera index is the array index.
        /// </summary>
        private Size2I[] _aoiSizes;
        private string _lengthUnit;
        private string _originalCalibrationId;
        /// <summary>
        /// Backing field for CalibConfigurationStep, whose being non-null marks the step as
        /// initialized.
        /// </summary>
        private ICalib2dConfigurationStepVm _calibConfigurationStep;
        private bool _isCanvasHidden;
        private bool _isOriginalCoordinateSystemAvailable;
        private bool _isOriginalCoordinateSystemVisible;
        private bool _isActivated;
        private ICalibrationService _calibrationService;
        private IImageCanvasView _imageCanvas;

        #endregion Private Fields

        #region Abstract Members

        public abstract bool ConfirmDiscard { get; }

        public abstract string GetValidationErrors();

        #endregion Abstract Members

        #region Protected Properties

        /// <summary>
        /// The number of cameras in the current configuration.
        /// </summary>
        /// <remarks>
        /// Do not call this before the configuration step is initialized.
        /// </remarks>
        protected int CameraCount => (_aoiSizes ?? throw new InvalidOperationException("AOI sizes must be initialized.")).Length;

        #endregion Protected Properties

        #region Protected Methods

        /// <summary>
        /// Called from InitializeAsync once the AOI sizes are known and the canvas images are
        /// sized, and before the calibration service is created by that call.
        /// </summary>
        protected abstract void InitializeMarkers(
            IReadOnlyList<Size2I> aoiSizes,
            IReadOnlyList<IComputedCalibration> cameraModels,
            bool camerasIndependent);

        #endregion Protected Methods

        /// <summary>
        /// The camera and device view models may be null, and every use below is guarded for that.
        /// </summary>
        protected CalibDefinitionVmBase(IMediator mediator, ICameraControlViewModel cameraControlViewModel, IDeviceControlViewModel deviceControlViewModel)
        {
            Mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

            OriginalCoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_originalCoordinateLines);

            CameraControlViewModel = cameraControlViewModel;

            if (CameraControlViewModel != null)
            {
                CameraControlViewModel.IsAoiSelectionVisible = false;
            }

            DeviceControlViewModel = deviceControlViewModel;

            if (DeviceControlViewModel != null)
            {
                DeviceControlViewModel.IsSynchronizationControlAvailable = true;
            }

            // Subscribe to airspace problem notifications to hide the canvas when required
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(
                notification => IsCanvasHidden = notification.AnyModalDialogOpen);
        }

        #region Public and Protected Members

        /// <summary>
        /// The length unit used by the calibration.
        /// </summary>
        public string LengthUnit
        {
            get => _lengthUnit;
            private set
            {
                if (string.Equals(_lengthUnit, value, StringComparison.Ordinal))
                    return;
                _lengthUnit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The ID of the original calibration being modified. May be null when a new calibration shall be created.
        /// </summary>
        protected string OriginalCalibrationId
        {
            get => _originalCalibrationId;
            private set
            {
                if (string.Equals(_originalCalibrationId, value, StringComparison.Ordinal))
                    return;
                _originalCalibrationId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The configuration step view model holding the initial settings for the calibration.
        /// </summary>
        /// <remarks>
        /// Also used as an indicator for initialization status.
        /// </remarks>
        protected ICalib2dConfigurationStepVm CalibConfigurationStep
        {
            get => _calibConfigurationStep;
            private set
            {
                // Notifies IsModificationOfExisting as well, because that property is derived from
                // this one.
                if (Equals(_calibConfigurationStep, value)) return;
                _calibConfigurationStep = value;
                OnPropertyChanged(nameof(IsModificationOfExisting));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The camera control view model used for managing camera-specific settings within the calibration wizard.
        /// </summary>
        public ICameraControlViewModel CameraControlViewModel { get; }

        public IDeviceControlViewModel DeviceControlViewModel { get; }

        /// <summary>
        /// A new array is built on each access, and its elements may be null because the
        /// constructor accepts null view models.
        /// </summary>
        private IReadOnlyList<IActivatableViewModel> ActivatableViewModels => new IActivatableViewModel[] { CameraControlViewModel, DeviceControlViewModel };

        /// <summary>
        /// A collection of coordinate systems visualizing the original calibration. This is empty, if no original calibration is set.
        /// </summary>
        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> OriginalCoordinateLines { get; }

        /// <summary>
        /// Hides the canvas while a modal dialog is open.
        /// </summary>
        public bool IsCanvasHidden
        {
            get => _isCanvasHidden;
            private set
            {
                if (_isCanvasHidden == value) return;
                _isCanvasHidden = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether <see cref="OriginalCoordinateLines"/> exist.
        /// </summary>
        public bool IsOriginalCoordinateSystemAvailable
        {
            get => _isOriginalCoordinateSystemAvailable;
            private set
            {
                if (_isOriginalCoordinateSystemAvailable == value)
                    return;
                _isOriginalCoordinateSystemAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether <see cref="OriginalCoordinateLines"/> is supposed to be visible.
        /// </summary>
        public bool IsOriginalCoordinateSystemVisible
        {
            get => _isOriginalCoordinateSystemVisible;
            set
            {
                if (_isOriginalCoordinateSystemVisible == value)
                    return;
                _isOriginalCoordinateSystemVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The property pattern yields false both when no configuration step is set and when its
        /// flag is false.
        /// </summary>
        public bool IsModificationOfExisting => CalibConfigurationStep is { IsModificationOfExisting: true };

        public event EventHandler ErrorsChanged;

        protected void FireErrorsChanged()
        {
            ErrorsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsActivated
        {
            get => _isActivated;
            set
            {
                if (_isActivated == value) return;
                _isActivated = value;
                OnPropertyChanged();
            }
        }

        public ICalibrationService CalibrationService
        {
            get => _calibrationService;
            private set
            {
                if (Equals(_calibrationService, value)) return;
                _calibrationService = value;
                OnPropertyChanged();
            }
        }

        public IImageCanvasView ImageCanvas
        {
            get => _imageCanvas;
            private set
            {
                if (Equals(_imageCanvas, value)) return;
                _imageCanvas = value;
                OnPropertyChanged();
            }
        }

        public virtual void SetCanvas(IImageCanvasView imageCanvas)
        {
            // A null canvas throws before anything is assigned.
            ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));

            // Null here means InitializeAsync has not run yet. In that case it will size the
            // images itself once the AOI sizes are known.
            if (_aoiSizes != null)
            {
                // This handles the case where a new canvas was set after other elements were initialized.
                // In this case we need to reinitialize the images with the new canvas style.
                ImageCanvas.InitializeImages(_aoiSizes);
            }
        }

        public virtual async Task InitializeAsync(
            ICalib2dConfigurationStepVm configurationStep,
            ICalib2dCalibrationMethodStepVm calibrationMethodStepVm,
            IReadOnlyList<IComputedCalibration> cameraModels,
            string originalCalibrationId)
        {
            // Rejects a null step before any state changes. OriginalCalibrationId may legitimately
            // be null for a new calibration.
            CalibConfigurationStep = configurationStep ?? throw new ArgumentNullException(nameof(configurationStep));
            OriginalCalibrationId = originalCalibrationId;

            // By this point CalibConfigurationStep and OriginalCalibrationId are already assigned.
            var cameraInfoDtos = configurationStep.SelectedCameraInfo ?? throw new NullReferenceException(
                nameof(ICalib2dConfigurationStepVm.SelectedCameraInfo));
            LengthUnit = configurationStep.LengthUnit;

            if (CameraControlViewModel != null)
            {
                CameraControlViewModel.SetAvailableCameras(cameraInfoDtos);
                // The thermal range control is shown as soon as at least one selected camera is
                // non-trackable.
                CameraControlViewModel.IsThermalRangeAdjustmentVisible = cameraInfoDtos.Any(info => info.IsCameraNonTrackable);
            }

            // For example, cameras at 1920x1080 and 640x480 give [1920x1080, 640x480], with index
            // 0 and index 1 being the camera indices.
            _aoiSizes = cameraInfoDtos.Select(o => o.MaxResolutionPx).ToArray();

            ImageCanvas?.InitializeImages(_aoiSizes); // We can only do this as soon as we know anything about the AOI sizes. An external call to SetCanvas might have ignored this.

            // Markers are built only after the AOI sizes exist, so subclasses can size and
            // position them against the images.
            InitializeMarkers(_aoiSizes, cameraModels, configurationStep.CamerasIndependent);

            var settings = configurationStep.GetCalibrationSettings();
            // ConfigureAwait(true) resumes on the captured context, so the property notifications
            // after the await are raised there as well.
            var calibrationService = await CreateCalibrationServiceAsync(cameraInfoDtos, settings, cameraModels).ConfigureAwait(true);
            CalibrationService = calibrationService;
            OnPropertyChanged(nameof(IsModificationOfExisting));
        }

        public async Task OnActivateAsync()
        {
            await ActivatableViewModels.ActivateAllNullableAsync().ConfigureAwait(true);
        }

        public async Task OnDeactivateAsync()
        {
            await ActivatableViewModels.DeactivateAllNullableAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Rebuilds the collection from scratch on each call. Without an existing calibration it
        /// stays empty, leaving Available false, while Visible is still set to true.
        /// </summary>
        protected async Task RefreshOriginalCoordinateSystem(decimal gridDistance)
        {
            // Throws when called before InitializeAsync or after Cleanup.
            if (CalibConfigurationStep == null)
                throw new ArgumentNullException(nameof(CalibConfigurationStep));

            _originalCoordinateLines.Clear();

            if (CalibConfigurationStep.IsModificationOfExisting)
            {
                if (OriginalCalibrationId == null)
                    throw new ArgumentNullException(nameof(OriginalCalibrationId));

                // The response is walked as a list whose position gives the camera index.
                var gridCoordinateSystemResponse = await Mediator.Send(new GetGridCoordinateSystems2dForFile(OriginalCalibrationId, gridDistance, null)).ConfigureAwait(true);
                AddCoordinateSystems(gridCoordinateSystemResponse, _originalCoordinateLines);
            }

            IsOriginalCoordinateSystemAvailable = _originalCoordinateLines.Count > 0;
            IsOriginalCoordinateSystemVisible = true;
        }

        /// <summary>
        /// Position i in the grid list becomes camera index i. Null entries are skipped but still
        /// use up their index, so [g0, null, g2] yields overlays for cameras 0 and 2 only. The Y
        /// axis point is optional and stays null when the grid has none.
        /// </summary>
        protected static void AddCoordinateSystems(
            IReadOnlyList<CoordinateGridPointsDto> grids,
            ICollection<ICoordinateSystemViewModel> overlay)
        {
            for (var i = 0; i < grids.Count; i++)
            {
                var grid = grids[i];

                if (grid == null)
                    continue;

                overlay.Add(new CoordinateSystemViewModel()
                {
                    Pt0 = new CameraPointPx(i, grid.ImagePt0Px),
                    PtX = new CameraPointPx(i, grid.ImagePtXPx),
                    PtY = grid.ImagePtYPx is { } ptYPx ? new CameraPointPx(i, ptYPx) : null
                });
            }
        }

        /// <summary>
        /// Integer division of the shorter side. For example, 1920x1080 gives 1080 / 3 = 360, and
        /// 640x481 gives 160.
        /// </summary>
        protected static int GetCoordinateSystemAxisSize(Size2I aoiSize) => Math.Min(aoiSize.Width, aoiSize.Height) / 3;

        /// <summary>
        /// Creates a calibration service using the specified parameters.
        /// </summary>
        protected abstract Task<ICalibrationService> CreateCalibrationServiceAsync(
            IReadOnlyList<CameraInfoDto> cameraInfoDtos, CalibrationSettingsDto calibrationSettings,
            IReadOnlyList<IComputedCalibration> computedCameraModels);

        /// <summary>
        /// Checks if the given point belongs to the given intended camera and lies within the allowed area.
        /// </summary>
        protected bool IsCameraPointValid(CameraPointPx? cameraPoint, int intendedCameraIndex)
        {
            // Invalid when no point is given or when no AOI sizes exist yet.
            if (!cameraPoint.HasValue || _aoiSizes == null)
                return false;
            var usedCameraIndex = cameraPoint.Value.CameraIndex;
            var point = cameraPoint.Value.PointPx;
            // The camera index is checked first, so the AOI lookup only happens for the intended
            // camera.
            return usedCameraIndex == intendedCameraIndex && _aoiSizes[usedCameraIndex].Contains(point, 0.5);
        }

        #endregion Public and Protected Members

        #region Lifecycle

        /// <summary>
        /// Clears the configuration step first, so IsModificationOfExisting turns false. Setting
        /// the AOI sizes to an empty array clears the canvas images and makes CameraCount return 0.
        /// A later SetCanvas then passes that empty array on.
        /// </summary>
        public virtual void Cleanup()
        {
            CalibConfigurationStep = null;
            OriginalCalibrationId = null;
            LengthUnit = null;
            _aoiSizes = Array.Empty<Size2I>();
            ImageCanvas?.InitializeImages(_aoiSizes);
            CameraControlViewModel?.Cleanup();
            CalibrationService = null;
            _originalCoordinateLines.Clear();
            IsOriginalCoordinateSystemAvailable = false;
            IsOriginalCoordinateSystemVisible = false;
        }

        #endregion Lifecycle

        /// <summary>
        /// A single static logger is shared by every subclass instance and is named after this base
        /// type.
        /// </summary>
        protected static readonly ILogger Log = LogManager.GetLogger(typeof(CalibDefinitionVmBase));

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var eventArgs = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion INotifyPropertyChanged Implementation
    }
}
