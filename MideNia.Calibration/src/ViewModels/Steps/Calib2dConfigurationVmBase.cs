/*
 * Drives a 2D calibration configuration step. It holds the chosen calibration type, the
 * multi-camera options and the set of camera previews, and it derives the view's visibility flags
 * from them. Subclasses add previews through AddCameraPreview, which hooks each one. Selecting a
 * preview then either recounts the selected cameras to set IsMultipleCameraSetup or, when
 * multi-camera use is not enabled, deselects every other preview. A drag-position monitor reports
 * the on-screen order, and OnDeactivateAsync builds SelectedCameraInfo in that order. On first
 * activation OnActivateAsync sets the type list and the default type, loads an existing
 * calibration if one is being modified, and then applies the default settings.
 */
using Dragablz;
using Sentinel.Licensing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MideNia.Common.Camera.ViewModels;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using MideNia.Common.Wizard;
using MediatR;
using MideNia.Calibration.Resources;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// The type parameter supplies the shared wizard data, of which this class reads only the
    /// full-grid and modification-of-existing flags.
    /// </summary>
    public abstract class Calib2dConfigurationVmBase<T> : CalibConfigurationVmBase<T>
        where T : class, ISharedCalibration2dWizardData
    {
        /// <summary>
        /// Its OrderChanged event replaces _sortedCameraPreviews with the order in which the
        /// previews are currently arranged.
        /// </summary>
        public HorizontalPositionMonitor CameraPreviewMonitor { get; } = new HorizontalPositionMonitor();

        private readonly ILicenseManager _licenseManager;

        protected Calib2dConfigurationVmBase(IMediator mediator, StepperWizardSharedDataLocator dataLocator,
            IDialogService dialogService, ILicenseManager licenseManager)
            : base(mediator, dataLocator, dialogService)
        {
            _licenseManager = licenseManager;

            // The view binds to a read-only wrapper, so only members of this class change which
            // previews exist.
            CameraPreviews = new ReadOnlyObservableCollection<CameraPreviewViewModelBase>(_cameraPreviews);

            CameraPreviewMonitor.OrderChanged += CameraPreviewMonitorOnOrderChanged;
        }

        private CalibrationType _selectedCalibrationType;
        public CalibrationType SelectedCalibrationType
        {
            get => _selectedCalibrationType;
            set
            {
                if (_selectedCalibrationType == value)
                {
                    return;
                }

                _selectedCalibrationType = value;
                // CamerasIndependent and the visibility flags are computed from the type, so their
                // bindings must be refreshed too; for example, switching to ScaleOnly makes
                // CamerasIndependent read false even while _camerasIndependent stays true.
                OnPropertyChanged(nameof(CamerasIndependent));
                OnPropertyChanged(nameof(MultiCameraSetupType));
                OnPropertyChanged(nameof(IsOriginsDistanceVisible));
                OnPropertyChanged(nameof(AreGridParametersVisible));
                OnPropertyChanged(nameof(IsMultiCameraSetupTypeVisible));
                OnPropertyChanged(nameof(SelectedCalibrationType));
            }
        }

        public IEnumerable<KeyValuePair<CalibrationType, string>> AvailableCalibrationTypes
        {
            get => _availableCalibrationTypes;
            private set
            {
                if (Equals(_availableCalibrationTypes, value))
                {
                    return;
                }

                _availableCalibrationTypes = value;
                OnPropertyChanged(nameof(AvailableCalibrationTypes));
            }
        }

        private double _originsDistance;
        public double OriginsDistance
        {
            get => _originsDistance;
            set
            {
                if (_originsDistance == value)
                {
                    return;
                }

                _originsDistance = value;
                OnPropertyChanged(nameof(OriginsDistance));
            }
        }

        private bool _camerasIndependent;
        public bool CamerasIndependent
        {
            // The stored choice counts only for a multi-camera setup that is not ScaleOnly; with
            // _camerasIndependent true but a single camera selected, this reads false and
            // GetCalibrationSettings saves false.
            get => _camerasIndependent && IsMultipleCameraSetup && SelectedCalibrationType != CalibrationType.ScaleOnly;
            set
            {
                // Compares against the stored field, not the computed getter, so the user's choice
                // is kept while it is masked and takes effect again once the conditions hold.
                if (_camerasIndependent == value)
                {
                    return;
                }

                _camerasIndependent = value;
                OnPropertyChanged(nameof(MultiCameraSetupType));
                OnPropertyChanged(nameof(IsOriginsDistanceVisible));
                OnPropertyChanged(nameof(CamerasIndependent));
            }
        }

        public MultiCameraSetupType MultiCameraSetupType
        {
            // Maps the effective flag, so whenever CamerasIndependent reads false (single camera
            // or ScaleOnly) the setup reports Joined.
            get => CamerasIndependent ? MultiCameraSetupType.Independent : MultiCameraSetupType.Joined;
            set
            {
                CamerasIndependent = value == MultiCameraSetupType.Independent;
                // Raised even when the assignment above changed nothing, so choosing Independent
                // while it is masked pushes the binding back to Joined.
                OnPropertyChanged(nameof(MultiCameraSetupType));
            }
        }

        private IReadOnlyList<CameraInfoDto>? _selectedCameraInfo;
        public IReadOnlyList<CameraInfoDto>? SelectedCameraInfo
        {
            get => _selectedCameraInfo;
            private set
            {
                if (Equals(_selectedCameraInfo, value))
                {
                    return;
                }

                _selectedCameraInfo = value;
                OnPropertyChanged(nameof(SelectedCameraInfo));
            }
        }

        public event EventHandler? CameraPreviewRemoved;

        protected override GetAllCalibrationNamesBase CreateGetAvailableCalibrationNamesRequest() =>
            new GetAllCalibrationNames2D();

        protected override GetCameraCalibrationInfoBase CreateGetCameraCalibrationInfoRequest(string calibrationId) =>
            new GetCameraCalibrationInfo2D(calibrationId, false, false);

        /// <summary>
        /// Adds the 2D-only values to the base settings; the independence flag saved is the
        /// effective value, not the raw stored choice.
        /// </summary>
        public override CalibrationSettingsDto GetCalibrationSettings()
        {
            var calibrationSettings = base.GetCalibrationSettings();
            calibrationSettings.CamerasDistance = OriginsDistance;
            calibrationSettings.CamerasIndependent = CamerasIndependent;
            return calibrationSettings;
        }

        public bool AreGridParametersVisible => SelectedCalibrationType == CalibrationType.FullWithGrid;

        /// <summary>
        /// The distance between origins is asked for only with grid calibration and joined multiple
        /// cameras; FullWithGrid with two selected cameras and Independent chosen hides it.
        /// </summary>
        public bool IsOriginsDistanceVisible => AreGridParametersVisible && IsMultipleCameraSetup && !CamerasIndependent;

        public bool IsMultiCameraSetupTypeVisible =>
            IsMultipleCameraSetup && SelectedCalibrationType != CalibrationType.ScaleOnly;

        private bool _isMultipleCameraSetup;

        /// <summary>
        /// Set from the count of selected previews in CamPreviewOnPropertyChanged when multi-camera
        /// use is enabled; a change refreshes every property computed from it.
        /// </summary>
        public bool IsMultipleCameraSetup
        {
            get => _isMultipleCameraSetup;
            set
            {
                if (_isMultipleCameraSetup == value)
                {
                    return;
                }

                _isMultipleCameraSetup = value;
                OnPropertyChanged(nameof(CamerasIndependent));
                OnPropertyChanged(nameof(MultiCameraSetupType));
                OnPropertyChanged(nameof(IsOriginsDistanceVisible));
                OnPropertyChanged(nameof(IsMultiCameraSetupTypeVisible));
                OnPropertyChanged(nameof(IsMultipleCameraSetup));
            }
        }

        public bool IsFullGridCalibration
        {
            get => _isFullGridCalibration;
            protected set
            {
                if (_isFullGridCalibration == value)
                {
                    return;
                }

                _isFullGridCalibration = value;
                OnPropertyChanged(nameof(IsFullGridCalibration));
            }
        }

        public ReadOnlyObservableCollection<CameraPreviewViewModelBase> CameraPreviews { get; }

        /// <summary>
        /// Previews in the order last reported by the monitor; until the first reorder this is
        /// insertion order.
        /// </summary>
        protected IReadOnlyList<CameraPreviewViewModelBase> SortedCameraPreviews => _sortedCameraPreviews;

        protected bool IsMultiCameraSupportedByLicense
        {
            get => _isMultiCameraSupportedByLicense;
            private set
            {
                if (_isMultiCameraSupportedByLicense == value)
                {
                    return;
                }

                _isMultiCameraSupportedByLicense = value;
                OnPropertyChanged(nameof(IsMultiCameraSupportedByLicense));
            }
        }

        /// <summary>
        /// Stops the selection handler from reacting to the Selected changes it makes itself while
        /// deselecting the other previews.
        /// </summary>
        private bool _selectedChanging;

        protected void AddCameraPreview(CameraPreviewViewModelBase camPreview)
        {
            if (camPreview == null)
            {
                throw new ArgumentNullException(nameof(camPreview));
            }

            // We need to sync the selected preview. That means that if some preview is selected 
            // we need to "unselect" all other previews and vice versa.
            camPreview.PropertyChanged += CamPreviewOnPropertyChanged;

            // Added to both lists so that the ordered list matches the set until the monitor
            // reports a new order.
            _cameraPreviews.Add(camPreview);
            _sortedCameraPreviews.Add(camPreview);
        }

        protected void RemoveCameraPreview(CameraPreviewViewModelBase camPreview)
        {
            if (camPreview == null)
            {
                throw new ArgumentNullException(nameof(camPreview));
            }

            // An unknown preview is rejected, so CameraPreviewRemoved is raised only for an actual
            // removal.
            if (!_cameraPreviews.Contains(camPreview))
            {
                throw new ArgumentException($"List of camera previews does not contains given preview.");
            }

            // We need to sync the selected preview. That means that if some preview is selected 
            // we need to "unselect" all other previews and vice versa.
            camPreview.PropertyChanged -= CamPreviewOnPropertyChanged;

            _cameraPreviews.Remove(camPreview);
            _sortedCameraPreviews.Remove(camPreview);
            // Raised only after the preview is gone from both lists.
            CameraPreviewRemoved?.Invoke(this, EventArgs.Empty);
        }

        private void CamPreviewOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(CameraPreviewViewModelBase.Selected))
            {
                return;
            }

            if (_selectedChanging)
            {
                return;
            }

            // With multi-camera use enabled every selection change recounts; selecting a second
            // camera turns IsMultipleCameraSetup true, and unselecting it turns it false again.
            if (IsMultiCameraSupportedByLicense)
            {
                IsMultipleCameraSetup = CameraPreviews.Count(o => o.Selected) > 1;
            }
            else
            {
                var preview = (CameraPreviewViewModelBase)sender;
                // In single-camera mode a deselection needs no action and may leave no camera
                // selected.
                if (!preview.Selected)
                {
                    return;
                }

                // Assigning Selected in the loop can raise the event again; this flag makes those
                // nested calls return at once. If A is selected and C is then clicked, A becomes
                // false and C stays true.
                _selectedChanging = true;
                foreach (var camPreview in CameraPreviews)
                {
                    camPreview.Selected = camPreview == preview;
                }

                _selectedChanging = false;
            }
        }

        private void CameraPreviewMonitorOnOrderChanged(object sender, OrderChangedEventArgs e)
        {
            // Replaces the list rather than reordering it, and the cast expects every item the
            // monitor holds to be a CameraPreviewViewModelBase.
            _sortedCameraPreviews = e.NewOrder.Cast<CameraPreviewViewModelBase>().ToList();
        }

        private static IEnumerable<KeyValuePair<CalibrationType, string>> GetSupportedCalibrationTypes(
            bool isFullGridCalibration)
        {
            // Full-grid calibration offers only FullWithGrid; otherwise every other enum value is
            // offered, each paired with its GetDescription text for display.
            var types = isFullGridCalibration
                ? new[] { CalibrationType.FullWithGrid }
                : Enum.GetValues(typeof(CalibrationType)).Cast<CalibrationType>()
                    .Where(o => o != CalibrationType.FullWithGrid);

            return types.Select(t => new KeyValuePair<CalibrationType, string>(t, t.GetDescription()));
        }

        protected override async Task InitializeCalibrationDefaultsAsync()
        {
            await base.InitializeCalibrationDefaultsAsync();

            // The base call must have assigned DefaultSettings; this exception signals a broken
            // contract rather than bad user input.
            if (DefaultSettings == null)
            {
                throw new InvalidOperationException($"Logic error - {nameof(DefaultSettings)} should have been assigned!");
            }

            // Runs after InitializeForModificationOfExisting in OnActivateAsync, so any distance
            // or independence flag set there is replaced by these defaults.
            OriginsDistance = DefaultSettings.CamerasDistance;
            CamerasIndependent = DefaultSettings.CamerasIndependent;
        }

        // Same start as the legacy base: the calibration types, then the existing calibration, then the defaults
        // (GetSupportedCalibrationTypes and InitializeForModificationOfExisting are only called from here).
        protected override async Task OnActivateAsync(bool initialize)
        {
            // Only the first activation sets up state, so later activations keep the user's
            // choices.
            if (initialize)
            {
                IsFullGridCalibration = SharedData.IsFullGridCalibration;
                AvailableCalibrationTypes = GetSupportedCalibrationTypes(IsFullGridCalibration);
                // Defaults to ScaleAndOrientation outside full-grid mode; the list and the
                // selection are set before the existing calibration loads, so an override of
                // InitializeForModificationOfExisting sees them and may change them.
                SelectedCalibrationType = IsFullGridCalibration ? CalibrationType.FullWithGrid : CalibrationType.ScaleAndOrientation;

                if (SharedData.IsModificationOfExisting)
                {
                    await InitializeForModificationOfExisting().ConfigureAwait(true);
                }

                await InitializeCalibrationDefaultsAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Subclasses override this to load an existing calibration; the base does nothing.
        /// </summary>
        protected virtual Task InitializeForModificationOfExisting() => Task.CompletedTask;

        protected override Task OnDeactivateAsync(bool commit)
        {
            if (commit)
            {
                // Built from the ordered list, so the first DTO belongs to the first selected
                // preview in display order; with nothing selected it is an empty array. A
                // deactivation without commit leaves the previous value unchanged.
                SelectedCameraInfo = _sortedCameraPreviews.Where(o => o.Selected).Select(o => o.GetCameraInfoDto())
                    .ToArray();
            }

            return Task.CompletedTask;
        }

        protected override string GetValidationErrors()
        {
            var sb = new StringBuilder();
            var baseErrors = base.GetValidationErrors();
            if (!string.IsNullOrEmpty(baseErrors))
            {
                sb.Append(baseErrors);
            }

            // Messages accumulate, so every problem is reported at once instead of only the first.
            if (CameraPreviews.Count == 0 || CameraPreviews.All(o => !o.Selected))
            {
                sb.AppendLine(Strings.NoCameraSelected);
            }

            // ScaleOnly allows exactly one camera, and a non-trackable camera may neither be
            // paired with another non-trackable one nor be the only selection; one non-trackable
            // plus one normal camera passes both of the last checks.
            if (CameraPreviews.Count(o => o.Selected) > 1 &&
                SelectedCalibrationType == CalibrationType.ScaleOnly)
            {
                sb.AppendLine(Strings.MultiCameraSelected);
            }

            if (CameraPreviews.Count(o => o.Selected && o.NonTrackable) > 1)
            {
                sb.AppendLine(Strings.MultiThermalCameraSelected);
            }

            // The count check runs first, so Single is called only when exactly one preview is
            // selected and cannot throw for zero or several.
            if (CameraPreviews.Count(o => o.Selected) == 1 &&
                CameraPreviews.Single(o => o.Selected).NonTrackable)
            {
                sb.AppendLine(Strings.OnlyThermalCameraSelected);
            }

            return sb.ToString();
        }

        public override void Cleanup()
        {
            base.Cleanup();

            // Resets the 2D choices to their initial values.
            OriginsDistance = 0;
            CamerasIndependent = false;
            IsMultipleCameraSetup = false;
            SelectedCameraInfo = null;

            // Handlers are detached before the lists are cleared so that previously held previews
            // no longer call back into this instance; unlike RemoveCameraPreview, this raises no
            // CameraPreviewRemoved.
            foreach (var camPreview in CameraPreviews)
            {
                camPreview.PropertyChanged -= CamPreviewOnPropertyChanged;
            }
            _cameraPreviews.Clear();
            _sortedCameraPreviews.Clear();
        }

        /// <summary>
        /// Starts empty so the view has a list to bind to before the first activation.
        /// </summary>
        private IEnumerable<KeyValuePair<CalibrationType, string>> _availableCalibrationTypes =
            Array.Empty<KeyValuePair<CalibrationType, string>>();

        private bool _isMultiCameraSupportedByLicense;
        private bool _isFullGridCalibration;

        private readonly ObservableCollection<CameraPreviewViewModelBase> _cameraPreviews = new();
        private List<CameraPreviewViewModelBase> _sortedCameraPreviews = new();
    }
}
