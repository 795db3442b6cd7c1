using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Infrastructure;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Notifications;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Nito.AsyncEx;
using Nito.Mvvm;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using GalriNor.Types.Geometry;

namespace MideNia.Common.Camera.ViewModels
{
    public class CameraControlViewModel : ICameraControlViewModel, INotifyPropertyChanged, IActivatableViewModel
    {
        #region Constants

        /// <summary>The time in milliseconds to wait that will be noticed as "waiting" by the user and shows a progress bar.</summary>
        private const int ShowProgressDelayMs = 250;

        #endregion

        #region Private Fields

        private readonly IMediator _mediator;
        private readonly IUiUpdateTimer _uiTimer;
        private readonly IDialogService _dialogService;

        private bool _isEnabled;

        private bool _isAoiControlActive;

        private bool _isAutoShutterActive;
        private bool _isFpsRestrictedByAntiAliasing;

        private Orientation _orientation;

        private double _fps;
        private bool _isShutterIndependent;

        private bool _isAoiSelectionVisible = true;

        private double _fpsMax;
        private double _fpsMin;

        private NotifyTask _fpsNotifyTask = NotifyTask.Create(Task.CompletedTask);

        /// <summary>The configuration of all cameras. Null if not initialized.</summary>
        private CameraGroupInfoDto _cameraGroupInfo;

        /// <summary>
        /// The shutter of all cameras (internal use only!).
        /// Null if not initialized.
        /// </summary>
        private double[] _allShutters;
        /// <summary>
        /// The minimum shutter of all cameras (internal use only!).
        /// Null if not initialized.
        /// </summary>
        private double[] _allShuttersMin;
        /// <summary>
        /// The maximum shutter of all cameras (internal use only!).
        /// Null if not initialized.
        /// </summary>
        private double[] _allShuttersMax;

        private double _autoShutterMs;
        private bool _hasHighSpeedCapability;
        private NotifyTask _shutterNotifyTask = NotifyTask.Create(Task.CompletedTask);

        /// <summary>
        /// A task that applies the AoI of the <see cref="CameraControlViewModel"/> to the camera-system.
        /// </summary>
        private NotifyTask _applyAoiTask = NotifyTask.Create(Task.CompletedTask);

        /// <summary>
        /// A task that switches the <see cref="CameraControlViewModel"/> into "AoI-Adjustment"-mode.
        /// This is necessary because changing the AoI requires the live-view to be stopped, which
        /// must be done async.
        /// </summary>
        private NotifyTask _adjustAoiNotifyTask = NotifyTask.Create(Task.CompletedTask);

        /// <summary>The selected camera / pair of cameras.</summary>
        private ICameraInfo _selectedCamera;
        /// <summary>The available cameras / pairs of cameras.</summary>
        private IReadOnlyList<ICameraInfo> _availableCameras;

        private AsyncLock _sequentialLock;

        private bool _isActivated;
        private bool _syncCameraAoi = true;
        private IReadOnlyList<Rectangle2I> _userAoIs = new List<Rectangle2I>();
        private IReadOnlyList<Rectangle2I> _currentCameraAoIs = new List<Rectangle2I>();


        private static readonly ILogger Log = LogManager.GetLogger(typeof(CameraControlViewModel));

        #endregion

        public CameraControlViewModel(IMediator mediator, IUiUpdateTimer uiTimer, IDialogService dialogService)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _uiTimer = uiTimer ?? throw new ArgumentNullException(nameof(uiTimer));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            AdjustAoiCommand = new DelegateCommand(OnAdjustAoi,
                    () => !IsAoiControlActive && AdjustAoiNotifyTask.IsCompleted)
                .ObservesProperty(() => IsAoiControlActive)
                .ObservesProperty(() => AdjustAoiNotifyTask);

            ApplyAoiCommand = new DelegateCommand(OnApplyAoi,
                    () => IsAoiControlActive && ApplyAoiTask.IsCompleted)
                .ObservesProperty(() => IsAoiControlActive)
                .ObservesProperty(() => ApplyAoiTask);

            AdjustThermalRangeCommand = new DelegateCommand(() => AdjustThermalRangeAsync().WithLogger(Log, _dialogService));
        }

        #region Public Properties

        /// <summary>
        /// Determines whether this CameraControlViewModel is enabled.
        /// </summary>
        /// <value>
        /// true if this CameraControlViewModel is enabled, false if not.
        /// </value>
        public bool IsEnabled
        {
            get => _isEnabled;
            private set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Determines whether this CameraControlViewModel's AoI control is active.
        /// </summary>
        /// <value>
        /// true if this CameraControlViewModel's AoI control is active, false if not.
        /// </value>
        public bool IsAoiControlActive
        {
            get => _isAoiControlActive;
            private set
            {
                if (_isAoiControlActive == value) return;
                _isAoiControlActive = value;
                OnPropertyChanged();
            }
        }

        public bool IsAutoShutterActive
        {
            get => _isAutoShutterActive;
            set
            {
                if (_isAutoShutterActive == value) return;
                _isAutoShutterActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether the FPS is restricted because line-averaging (anti-aliasing) is active.
        /// In this case, setting FPS larger than this restricted maximum has no effect.
        /// </summary>
        public bool IsFpsRestrictedByAntiAliasing
        {
            get => _isFpsRestrictedByAntiAliasing;
            set
            {
                if (_isFpsRestrictedByAntiAliasing == value) return;
                _isFpsRestrictedByAntiAliasing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The command that switches the <see cref="CameraControlViewModel"/> into "AoI-Adjustment"-mode.
        /// </summary>
        public DelegateCommand AdjustAoiCommand { get; }

        /// <summary>
        /// The command that applies the AoI of the <see cref="CameraControlViewModel"/> to the camera-system.
        /// </summary>
        public DelegateCommand ApplyAoiCommand { get; }

        /// <summary>
        /// The orientation of the user-control.
        /// </summary>
        public Orientation Orientation
        {
            get => _orientation;
            set
            {
                if (_orientation == value) return;
                _orientation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether the camera selector (visible in multi-camera-mode) and the AoI selection is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if user may select camera and change the AoI, <c>false</c> if not.
        /// </value>
        public bool IsAoiSelectionVisible
        {
            get => _isAoiSelectionVisible;
            set
            {
                if (_isAoiSelectionVisible == value) return;
                _isAoiSelectionVisible = value;
                OnPropertyChanged(nameof(IsAffectedCameraVisible));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the FPS of the camera (camera-system). When in single-camera-mode the FPS of the
        /// current camera. When in multi-camera-mode the FPS of the first selected camera.
        /// </summary>
        /// <value>
        /// The FPS.
        /// </value>
        public double Fps
        {
            get => _fps;
            set
            {
                if (_fps == value) return;
                // ignore rounding errors
                if (Math.Abs(_fps - value) < 0.00001) return;
                _fps = value;
                OnPropertyChanged(nameof(FpsPercentage));
                OnPropertyChanged();
                // Each change replaces FpsNotifyTask with a new task. Earlier requests are not
                // cancelled, so rapid slider moves can produce several overlapping SetCameraFps
                // calls.
                FpsNotifyTask = NotifyTask.Create(SetFpsAsync(value)).WithLogger(Log, Strings.CameraError);
            }
        }

        /// <summary>
        /// Gets the FPS as percentage (0 to 100) of the maximum possible FPS.
        /// </summary>
        /// <value>
        /// The FPS as percentage.
        /// </value>
        public double FpsPercentage => Fps / FpsMax * 100.0;

        public NotifyTask FpsNotifyTask
        {
            get => _fpsNotifyTask;
            private set
            {
                if (Equals(_fpsNotifyTask, value)) return;
                _fpsNotifyTask = value;
                OnPropertyChanged();
            }
        }

        public double FpsMax
        {
            get => _fpsMax;
            private set
            {
                if (_fpsMax == value) return;
                _fpsMax = value;
                OnPropertyChanged(nameof(FpsPercentage));
                OnPropertyChanged();
            }
        }

        public double FpsMin
        {
            get => _fpsMin;
            private set
            {
                if (_fpsMin == value) return;
                _fpsMin = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the maximum is ms. When in single-camera mode the shutter of the current camera.
        /// When in multi-camera-mode the shutter of the first selected camera.
        /// </summary>
        /// <value>
        /// The shutter in milliseconds.
        /// </value>
        public double ShutterMs
        {
            get
            {
                if (_allShutters == null || _cameraGroupInfo == null || SelectedCamera == null)
                    return 0;

                // With shared exposure all cameras hold the same value, so the first entry stands
                // for all of them.
                if (!IsShutterIndependent)
                    return _allShutters[0];

                // In independent mode the value comes from the first camera of the selected camera
                // or pair. The other camera of a pair is assumed to hold the same value, because
                // SetShutterAsync writes it to every id of the selection.
                var cameraIndex = _cameraGroupInfo.GetCameraIndex(SelectedCamera.GetCameraIds()[0]);
                return _allShutters[cameraIndex];
            }
            set
            {
                // Compares against the computed ShutterMs, which is 0 before initialization.
                // Setting 0 early is therefore a no-op.
                if (ShutterMs == value) return;
                // ignore rounding errors
                if (Math.Abs(ShutterMs - value) >= 0.00000001)
                    ShutterNotifyTask = NotifyTask.Create(SetShutterAsync(value)).WithLogger(Log, Strings.CameraError);
                OnPropertyChanged(nameof(ShutterPerSecond));
                OnPropertyChanged();
            }
        }

        IReadOnlyList<double> ICameraControlViewModel.ShutterMs => _allShutters ?? Array.Empty<double>();

        public double ShutterPerSecond
        {
            get
            {
                var shutterMs = ShutterMs;
                if (shutterMs <= 0) return 0;
                return 1000 / shutterMs;
            }
            set
            {
                if (ShutterPerSecond == value) return;
                if (value > 0)
                    ShutterMs = 1000.0 / value;
                OnPropertyChanged(nameof(ShutterPerSecond));
            }
        }

        public bool IsShutterIndependent
        {
            get => _isShutterIndependent;
            set
            {
                if (_isShutterIndependent == value) return;
                _isShutterIndependent = value;
                OnPropertyChanged(nameof(IsAffectedCameraVisible));
                OnPropertyChanged();
                // Notify all Shutter-properties in order to update the UI,
                // since properties for the current camera.
                OnPropertyChanged(nameof(ShutterMin));
                OnPropertyChanged(nameof(ShutterMax));
                OnPropertyChanged(nameof(ShutterPerSecondMin));
                OnPropertyChanged(nameof(ShutterPerSecondMax));
                OnPropertyChanged(nameof(ShutterMs));
                OnPropertyChanged(nameof(ShutterPerSecond));
            }
        }

        private bool _isIndependentShutterAvailable;
        public bool IsIndependentShutterAvailable
        {
            get => _isIndependentShutterAvailable;
            set
            {
                if (_isIndependentShutterAvailable == value) return;
                _isIndependentShutterAvailable = value;
                OnPropertyChanged(nameof(IsAffectedCameraVisible));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shown for thermal cameras only; the camera pages set it from the open cameras.
        /// </summary>
        public bool IsThermalRangeAdjustmentVisible { get; set; }

        /// <summary>
        /// Lets the user change the temperature range that the thermal cameras map onto their images.
        /// </summary>
        public DelegateCommand AdjustThermalRangeCommand { get; }

        private async Task AdjustThermalRangeAsync()
        {
            // No range means no thermal camera is open.
            var range = await _mediator.Send(new GetThermalCameraMappedRange()).ConfigureAwait(true);
            if (range is null)
                return;

            var dialogVm = new ChangeThermalParametersViewModel(range.Value);
            if ((await _dialogService.ShowCustomDialog(dialogVm).ConfigureAwait(true)).IsNegative())
                return;

            await _mediator.Send(new SetThermalCameraMappedRange(dialogVm.MappedTemperatureRange)).ConfigureAwait(true);
        }

        public bool HasHighSpeedCapability
        {
            get => _hasHighSpeedCapability;
            private set
            {
                if (_hasHighSpeedCapability == value) return;
                _hasHighSpeedCapability = value;
                OnPropertyChanged(nameof(ShutterPerSecondMin));
                OnPropertyChanged(nameof(ShutterPerSecondMax));
                OnPropertyChanged();
            }
        }

        public double AutoShutterMs
        {
            get => _autoShutterMs;
            private set
            {
                if (_autoShutterMs == value) return;
                _autoShutterMs = value;
                OnPropertyChanged();
            }
        }

        public NotifyTask ShutterNotifyTask
        {
            get => _shutterNotifyTask;
            private set
            {
                if (Equals(_shutterNotifyTask, value)) return;
                _shutterNotifyTask = value;
                OnPropertyChanged();
            }
        }

        private NotifyTask ApplyAoiTask
        {
            get => _applyAoiTask;

            set
            {
                if (Equals(_applyAoiTask, value)) return;
                _applyAoiTask = value;
                OnPropertyChanged();
            }
        }

        private NotifyTask AdjustAoiNotifyTask
        {
            get => _adjustAoiNotifyTask;
            set
            {
                if (Equals(_adjustAoiNotifyTask, value)) return;
                _adjustAoiNotifyTask = value;
                OnPropertyChanged();
            }
        }

        public double ShutterMin
        {
            get
            {
                if (_allShuttersMin == null || _cameraGroupInfo == null || SelectedCamera == null)
                    return 0;

                if (!IsShutterIndependent)
                    return _allShuttersMin.Min();

                var cameraIndex = _cameraGroupInfo.GetCameraIndex(SelectedCamera.GetCameraIds()[0]);
                return _allShuttersMin[cameraIndex];
            }
        }

        public double ShutterMax
        {
            get
            {
                if (_allShuttersMax == null || _cameraGroupInfo == null || SelectedCamera == null)
                    return 1.0; // avoid div by zero warning in binding-converter InvertConverter

                if (!IsShutterIndependent)
                    return _allShuttersMax.Max();

                var cameraIndex = _cameraGroupInfo.GetCameraIndex(SelectedCamera.GetCameraIds()[0]);
                return _allShuttersMax[cameraIndex];
            }
        }

        /// <summary>Gets the minimum shutter. Setting to larger shutter value gives higher FPS.</summary>
        /// <value>The minimum shutter of all affected cameras.</value>
        public double ShutterPerSecondMin
        {
            get
            {
                // Without high-speed capability both per-second bounds stay at 0 and 1, which do
                // not depend on the camera limits.
                if (_allShuttersMax == null || SelectedCamera == null || !HasHighSpeedCapability)
                    return 0.0; // avoid div by zero warning in binding-converter InvertConverter

                // The lowest rate per second comes from the longest exposure. For example, a
                // ShutterMax of 50 ms gives 1000 / 50 = 20 per second.
                var shutter = ShutterMax;
                return shutter > 0 ? 1000.0 / shutter : 0.0;
            }
        }

        /// <summary>Gets the maximum shutter. Setting to smaller shutter value gives smaller FPS.</summary>
        /// <value>The maximum shutter of all affected cameras.</value>
        public double ShutterPerSecondMax
        {
            get
            {
                if (_allShuttersMin == null || SelectedCamera == null || !HasHighSpeedCapability)
                    return 1; // avoid div by zero warning in binding-converter InvertConverter

                // The highest rate per second comes from the shortest exposure. For example, a
                // ShutterMin of 0.1 ms gives 10000 per second.
                var shutter = ShutterMin;
                return shutter > 0 ? 1000.0 / shutter : 0.0;
            }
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

        /// <summary>Determines whether AoIs are changed of all cameras, and whether current AoIs get written back if they were changed.</summary>
        /// <value><c>true</c> to sync all cameras, <c>false</c> if not.</value>
        public bool SyncCameraAoi
        {
            get => _syncCameraAoi;
            set
            {
                if (_syncCameraAoi == value) return;
                _syncCameraAoi = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets the AoI(s) as set by the user.</summary>
        /// <value>The AoI(s).</value>
        /// <remarks> Sets only internal (user) AoI, do not write back to camera. </remarks>
        public IReadOnlyList<Rectangle2I> UserAoIs
        {
            get => _userAoIs;
            set
            {
                if (Equals(_userAoIs, value)) return;
                _userAoIs = value;
                OnPropertyChanged();
            }
        }

        public IReadOnlyList<Rectangle2I> CurrentCameraAoIs
        {
            get => _currentCameraAoIs;
            private set
            {
                if (Equals(_currentCameraAoIs, value)) return;

                _currentCameraAoIs = value;
                OnPropertyChanged(nameof(HasMultipleAoIs));
                OnPropertyChanged();
            }
        }

        public event EventHandler SelectedCameraChanged;



        /// <summary>The selected camera / pair of cameras.</summary>
        public ICameraInfo SelectedCamera
        {
            get => _selectedCamera;
            set
            {
                if (Equals(value, _selectedCamera)) return;
                _selectedCamera = value;

                OnPropertyChanged(nameof(SelectedCameraOrPairIndex));
                OnPropertyChanged();

                // Notify all Shutter-properties in order to update the UI,
                // since properties for the current camera.
                OnPropertyChanged(nameof(ShutterMin));
                OnPropertyChanged(nameof(ShutterMax));
                OnPropertyChanged(nameof(ShutterPerSecondMin));
                OnPropertyChanged(nameof(ShutterPerSecondMax));
                OnPropertyChanged(nameof(ShutterMs));
                OnPropertyChanged(nameof(ShutterPerSecond));


                SelectedCameraChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The index of the selected camera or pair of cameras.</summary>
        public int SelectedCameraOrPairIndex
        {
            get
            {
                // Returns -1 when there is no list or the selection is not in it, including after
                // Cleanup.
                if (_availableCameras == null)
                    return -1;

                for (var i = 0; i < _availableCameras.Count; i++)
                {
                    if (Equals(_availableCameras[i], SelectedCamera))
                        return i;
                }

                return -1;
            }
        }

        public bool HasMultipleAoIs => CurrentCameraAoIs.Count > 1;

        /// <summary>Determines whether the camera-system is multi-camera-system.</summary>
        public bool IsMultiCameraSystem => _availableCameras?.Count > 1;


        /// <summary>Determines whether the camera-system has multiple pairs.</summary>
        public bool HasMultiplePairs => _availableCameras?.OfType<StereoCameraInfoDto>().Count() > 1;

        /// <summary>Determines whether the ComboBox for affected camera(s) is visible.</summary>
        public bool IsAffectedCameraVisible => IsMultiCameraSystem && IsIndependentShutterAvailable && IsShutterIndependent
                                               && (!IsAoiSelectionVisible || !HasMultiplePairs);

        /// <summary>The available cameras / pairs of cameras.</summary>
        public IReadOnlyList<ICameraInfo> AvailableCameras
        {
            get => _availableCameras;
            private set
            {
                if (Equals(_availableCameras, value)) return;
                _availableCameras = value;

                OnPropertyChanged(nameof(SelectedCameraOrPairIndex));
                OnPropertyChanged(nameof(IsMultiCameraSystem));
                OnPropertyChanged(nameof(IsAffectedCameraVisible));
                OnPropertyChanged(nameof(HasMultiplePairs));
                OnPropertyChanged();
            }
        }




        /// <summary>
        /// Sets the <see cref="AvailableCameras"/> and sets <see cref="SelectedCamera"/> to the first camera.
        /// </summary>
        /// <param name="cameras">The <see cref="ICameraInfo"/> to select from.</param>
        public void SetAvailableCameras(IReadOnlyList<ICameraInfo> cameras)
        {
            AvailableCameras = cameras ?? throw new ArgumentNullException(nameof(cameras));
            // Throws on an empty list, because the first element is required as the initial
            // selection.
            SelectedCamera = cameras.First();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the sequential lock of surrounding view model.
        /// </summary>
        /// <param name="sequentialLock">The sequential lock.</param>
        /// <exception cref="InvalidOperationException">Sequential lock already set.</exception>
        /// <exception cref="ArgumentNullException">sequentialLock</exception>
        public void SetSequentialLock(AsyncLock sequentialLock)
        {
            // The lock can be set only once, which keeps one shared lock for the lifetime of this
            // view model.
            if (_sequentialLock != null)
                throw new InvalidOperationException("Sequential lock already set.");

            _sequentialLock = sequentialLock ?? throw new ArgumentNullException(nameof(sequentialLock));
        }

        /// <summary>
        /// Applies current AoI to the camera-system, if current selection is different from current camera AoI.
        /// </summary>
        public async Task ApplyAoiIfNeeded()
        {
            // Applies only when in adjustment mode and the user selection differs from the camera.
            // Otherwise it just leaves adjustment mode without a camera call.
            if (IsAoiControlActive && !CurrentCameraAoIs.SequenceEqual(UserAoIs))
                await ApplyAoiAsync();
            else
                IsAoiControlActive = false;
        }

        public async Task WaitForRunningAoiApplication()
        {
            await ApplyAoiTask.TaskCompleted;
        }

        public async Task OnActivateAsync()
        {
            try
            {
                var cameraGroupInfo =
                   await _mediator.Send(new GetCameraGroupInfo());

                _cameraGroupInfo = cameraGroupInfo;
                // The field is assigned before the null check. After a failure it stays null, and
                // all shutter getters fall back to their defaults.
                if (_cameraGroupInfo == null)
                    throw new InvalidOperationException("Failed to retrieve camera group information.");
                HasHighSpeedCapability = _cameraGroupInfo.HasHighSpeedCapability;

                // Ensures that all fields are up-to-date.
                await UpdateCameraFeaturesAsync();


            }
            finally
            {
                // Register the UiTimer to update the FPS readings.
                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(
                    _uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
            }
        }

        public Task OnDeactivateAsync()
        {
            // Deactivation disables the panel and drops the group info, but it keeps the exposure
            // arrays and camera list until Cleanup.
            IsEnabled = IsAoiControlActive = HasHighSpeedCapability = false;

            // Previous selection may differ for new camera.
            CurrentCameraAoIs = new List<Rectangle2I>();
            UserAoIs = new List<Rectangle2I>();

            _cameraGroupInfo = null;

            // Unregister the UiTimer from updating the FPS readings.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(
                _uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);

            return Task.CompletedTask;
        }

        public void Cleanup()
        {
            // Reset all temporary values.
            _allShutters = null;
            _allShuttersMin = null;
            _allShuttersMax = null;
            IsShutterIndependent = false;
            AvailableCameras = null;
            SelectedCamera = null;
        }

        #endregion

        private async Task SetFpsAsync(double fps)
        {
            var setFpsTask = _mediator.Send(new SetCameraFps(fps));


            // Starts the camera call first and races it against a short delay, so the progress
            // dialog only appears when the call outlasts ShowProgressDelayMs (250 ms). A fast call
            // never flashes a dialog. The using block accepts null, so the no-dialog case disposes
            // nothing.
            var showProgressDialog = await Task.WhenAny(setFpsTask, Task.Delay(ShowProgressDelayMs)) != setFpsTask;
            // The dialog stays open across the follow-up reads, so the operator sees progress
            // until the readings shown match the camera again.
            using (showProgressDialog ? _dialogService.ShowProgressDialog(Strings.SettingFps, true) : null)
            {
                await setFpsTask;

                // The camera may clamp or adjust the requested frame rate, and a new rate can
                // change the exposure limits. Both are re-read rather than trusting the requested
                // value.
                await UpdateFpsFromCameraAsync();
                await UpdateShutterMsFromCameraAsync();


            }


            EventNotifier.Publish(new CameraOrImageSetupChanged());
        }

        private async Task UpdateFpsFromCameraAsync()
        {
            var fps = await _mediator.Send(new GetCameraFps(false));
            FpsMax = fps.Max;
            FpsMin = fps.Min;
            // Writes the backing field, not Fps, because the Fps setter would send the value back
            // to the camera and start another SetFpsAsync loop.
            _fps = fps.Value;
            OnPropertyChanged(nameof(Fps));
            OnPropertyChanged(nameof(FpsPercentage));
        }

        private async Task SetShutterAsync(double shutter)
        {
            if (_availableCameras == null || SelectedCamera == null || _allShutters == null || _cameraGroupInfo == null)
                throw new InvalidOperationException("CameraControlViewModel is not fully initialized.");

            // Shared exposure rebuilds the whole array with one value per camera. This overwrites
            // any earlier per-camera values.
            if (!IsShutterIndependent)
            {
                var cameraCount = _cameraGroupInfo.CameraCount;
                _allShutters = Enumerable.Repeat(shutter, cameraCount).ToArray();
            }
            else
            {
                var cameraIds = SelectedCamera.GetCameraIds();
                // A stereo pair returns several ids, and every camera of the selection gets the
                // same exposure. The indexes follow _cameraGroupInfo's camera order, the same
                // order used to read _allShutters.
                foreach (var cameraId in cameraIds)
                {
                    var index = _cameraGroupInfo.GetCameraIndex(cameraId);
                    _allShutters[index] = shutter;
                }
            }

            // Sends the full array for all cameras, not just the changed entries.
            var setShutterTask = _mediator.Send(new SetCameraShutter(_allShutters));



            var showProgressDialog = await Task.WhenAny(setShutterTask, Task.Delay(ShowProgressDelayMs)) != setShutterTask;
            using (showProgressDialog ? _dialogService.ShowProgressDialog(Strings.SettingShutter, true) : null)
            {
                await setShutterTask;

                await UpdateFpsFromCameraAsync();
                await UpdateShutterMsFromCameraAsync();
            }


            EventNotifier.Publish(new CameraOrImageSetupChanged());
        }

        public async Task UpdateShutterMsFromCameraAsync()
        {
            var result = await _mediator.Send(new GetCameraShutter(false));
            // Under automatic exposure only the first camera's current value is shown. The min,
            // max and manual arrays are left untouched, so manual settings survive while auto mode
            // runs.
            if (IsAutoShutterActive)
            {
                AutoShutterMs = result.First().Value;
            }
            else
            {
                _allShuttersMin = result.Select(o => o.Min).ToArray();
                _allShuttersMax = result.Select(o => o.Max).ToArray();
                _allShutters = result.Select(o => o.Value).ToArray();

                OnPropertyChanged(nameof(ShutterMin));
                OnPropertyChanged(nameof(ShutterMax));
                OnPropertyChanged(nameof(ShutterPerSecondMin));
                OnPropertyChanged(nameof(ShutterPerSecondMax));
                OnPropertyChanged(nameof(ShutterMs));
                OnPropertyChanged(nameof(ShutterPerSecond));
            }
        }

        private void OnAdjustAoi()
        {
            AdjustAoiNotifyTask = NotifyTask.Create(AdjustAoiAsync).WithLogger(Log, Strings.CameraError);
        }

        private async Task AdjustAoiAsync()
        {
            // The lock is shared with the surrounding view model. It keeps the AoI reset from
            // overlapping other sequential camera operations, so SetSequentialLock must run before
            // the adjust command.
            if (_sequentialLock == null)
                throw new InvalidOperationException("SetSequentialLock must be called first.");

            using (await _sequentialLock.LockAsync())
            {
                // Resets the camera AoIs so the operator adjusts against the full sensor. The
                // features are then re-read, because frame rate and exposure limits depend on the
                // AoI.
                var resetAoiTask = _mediator.Send(new ResetCameraAoIs());
                var showProgressDialog = await Task.WhenAny(resetAoiTask, Task.Delay(ShowProgressDelayMs)) != resetAoiTask;
                using (showProgressDialog ? _dialogService.ShowProgressDialog(Strings.AdjustingAoi, true) : null)
                {
                    await resetAoiTask;

                    await UpdateCameraFeaturesAsync();
                }

                UserAoiChanged?.Invoke(this, EventArgs.Empty);
                // Set last, so the Apply command only becomes available once the reset and re-read
                // have finished.
                IsAoiControlActive = true;
            }
        }

        private void OnApplyAoi()
        {
            ApplyAoiTask = NotifyTask.Create(ApplyAoiAsync).WithLogger(Log, Strings.CameraError);
        }

        private async Task ApplyAoiAsync()
        {
            // Cleared first, so the Apply command disables right away and cannot be triggered
            // twice while the request runs.
            IsAoiControlActive = false;

            var setAoiTask = _mediator.Send(new SetCameraAoIs(UserAoIs.ToArray()));
            var showProgressDialog = await Task.WhenAny(setAoiTask, Task.Delay(ShowProgressDelayMs)) != setAoiTask;
            using (showProgressDialog ? _dialogService.ShowProgressDialog(Strings.AdjustingAoi, true) : null)
            {
                await setAoiTask; // to avoid showing 100% FPS values due to non-adjusted AoIs.

                await UpdateAoiFromCameraAsync(); // update AoIs with adjusted values
                await UpdateFpsFromCameraAsync(); // update FPS due to change of AoIs
                await UpdateShutterMsFromCameraAsync();
            }

            UserAoiChanged?.Invoke(this, EventArgs.Empty);
        }

        private async Task UpdateAoiFromCameraAsync()
        {
            var aois = await _mediator.Send(new GetCameraAoIs());
            CurrentCameraAoIs = aois.ToList();
            // The user AoIs keep only the size of each camera AoI, in a rectangle built from that
            // size alone. Its position is whatever that constructor gives. CurrentCameraAoIs keeps
            // the full rectangles as adjusted by the camera.
            UserAoIs = aois.Select(o => new Rectangle2I(o.Size)).ToList();
        }

        private async Task UpdateCameraFeaturesAsync()
        {
            // Only update stuff if camera is ready to use.
            var isCameraOpen = await _mediator.Send(new IsCameraOpen(false));
            // When the camera is closed nothing is read, and IsEnabled keeps its previous value.
            if (isCameraOpen)
            {
                // Exposure is read before frame rate and AoI. Its per-camera arrays must exist
                // before the shutter getters and SetShutterAsync can be used.
                await UpdateShutterMsFromCameraAsync();

                await UpdateFpsFromCameraAsync();

                await UpdateAoiFromCameraAsync();

                IsEnabled = true;
                IsAoiControlActive = false;
            }
        }

        private void UiTimerOnTick(object sender, UiUpdateTimerEventArgs e)
        {
            // Update readings.
            if (IsActivated && IsAutoShutterActive)
            {
                // Fire-and-forget on each timer tick. Only activated views with automatic exposure
                // poll the camera, and failures are logged instead of being thrown on the UI
                // thread.
                UpdateShutterMsFromCameraAsync().WithLogger(Log);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler UserAoiChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
