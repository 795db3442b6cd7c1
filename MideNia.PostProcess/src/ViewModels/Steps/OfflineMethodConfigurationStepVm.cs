/*
 * Configures an offline 2D method in a wizard, where each camera is an image loaded from a file
 * rather than a live device. The constructor registers the instance in the shared wizard data and
 * wires add and remove commands that run asynchronous work with logging and error dialogs. Adding
 * opens a file dialog, remembers the folder, loads the image through the mediator and appends a
 * selected preview. Removing asks for confirmation first, and both paths recompute the
 * multi-camera flag and whether another camera may be added. The first activation loads existing
 * method names, which name validation checks case-insensitively, and Cleanup resets this state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Wizard;
using MideNia.PostProcess.Resources;
using Privenex.WpfUtils.Tasks;

using GalriNor.Types;
using GalriNor.Types.Wpf;

using MediatR;

using Prism.Commands;
using Prism.Common;

using Sentinel.Licensing;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.ViewModels.Steps
{
    public class OfflineMethodConfigurationStepVm : Calib2dConfigurationVmBase<SharedOfflineMethod2dWizardData>, IOfflineMethodConfigurationStepVm
    {
        /// <summary>
        /// Must be loaded by the initializing activation before GetNameValidationError runs,
        /// because that method reads it directly.
        /// </summary>
        private IReadOnlyList<string> _existingMethodNames;

        /// <summary>
        /// Folder of the last chosen image, so the next open-file dialog starts there; null until
        /// the first successful pick.
        /// </summary>
        private string _lastOpenDirectory;
        /// <summary>
        /// Starts true so the first camera can be added; after each add it follows the license's
        /// multi-camera permission, and removal or Cleanup sets it back to true.
        /// </summary>
        private bool _canAddNewCamera = true;

        public OfflineMethodConfigurationStepVm(
            StepperWizardSharedDataLocator locator, IMediator mediator, IDialogService dialogService, ILicenseManager licenseManager)
            : base(mediator, locator, dialogService, licenseManager)
        {
            // Registers this instance in the shared wizard data so other steps can reach the
            // configuration.
            SharedData.ConfigurationStep = this;

            // The command's enabled state follows CanAddNewCamera through its property-change
            // notification.
            AddCameraCommand = new DelegateCommand(
                                                   () => AddCameraAsync().WithLogger(Log, dialogService, Strings.LoadImageFailed))
                               .ObservesCanExecute(() => CanAddNewCamera);

            // Has no can-execute condition; a null parameter makes RemoveCameraAsync throw
            // ArgumentNullException inside the logged task.
            RemoveCameraCommand = new DelegateCommand<FileCameraPreviewViewModel>(o => RemoveCameraAsync(o).WithLogger(Log, dialogService, Strings.RemoveCameraFailed));
        }

        #region Overrides of StepperWizardPageViewModel<SharedMethod2dWizardData>

        /// <summary>
        /// Shares its backing value with CalibrationName, so setting either changes both; the extra
        /// notification is raised for MethodName.
        /// </summary>
        public string MethodName
        {
            get => CalibrationName;
            set
            {
                CalibrationName = value;
                OnPropertyChanged();
            }
        }

        #region Overrides of Calib2dConfigurationVmBase<SharedOfflineMethod2dWizardData>

        protected override bool IsResetAoiRequired => false;
        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

        #region Overrides of Calib2dConfigurationVmBase<SharedMethod2dWizardData>

        /// <summary>
        /// Offline methods request no live cameras, so an empty list is returned.
        /// </summary>
        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            return Task.FromResult((IReadOnlyList<string>)new List<string>());
        }

        protected override bool ConfirmDiscard => false;

        #endregion Overrides of Calib2dConfigurationVmBase<SharedMethod2dWizardData>

        #region Implementation of ICalib2dConfigurationStepVm

        /// <summary>
        /// Offline methods are always new and never calibrate a camera model, so these members are
        /// fixed and the lists below are empty.
        /// </summary>
        public bool IsModificationOfExisting => false;
        public bool CalibrateCameraModel => false;
        public bool AnyCameraNeedsModelCalibration => false;

        public IReadOnlyList<CameraInfoDto> GetCamerasRequiringCameraModelCalibration()
        {
            return Array.Empty<CameraInfoDto>();
        }

        public IReadOnlyList<CameraModelDto> GetSelectedCameraModels()
        {
            return Array.Empty<CameraModelDto>();
        }

        #endregion

        #endregion

        public bool CanAddNewCamera
        {
            get => _canAddNewCamera;
            private set
            {
                if (_canAddNewCamera == value) return;
                _canAddNewCamera = value;
                OnPropertyChanged();
            }
        }

        public ICommand AddCameraCommand { get; }
        public DelegateCommand<FileCameraPreviewViewModel> RemoveCameraCommand { get; }

        #region Overrides of ValidatableStepViewModel<MethodWizardSharedDataBase,SharedOfflineMethod2dWizardData>

        protected override async Task OnActivateAsync(bool initialize)
        {
            await base.OnActivateAsync(initialize).ConfigureAwait(true);
            if (initialize)
            {
                // Realtime and offline 2D methods are listed, so a name of any existing 2D method is
                // reported as a duplicate here.
                var existingMethodNames = await Mediator.Send(new GetAllExistingMethodNames(false)).ConfigureAwait(true);
                _existingMethodNames = existingMethodNames;
            }
        }

        private async Task AddCameraAsync()
        {
            var settings = new OpenFileDialogSettings();

            // Leaves the dialog's default start folder when no image has been chosen yet.
            if (!string.IsNullOrEmpty(_lastOpenDirectory))
            {
                settings.InitialDirectory = _lastOpenDirectory;
            }

            var res = DialogService.ShowOpenFileDialog(settings);
            // Canceling, or a result without a file, leaves the folder and the previews unchanged.
            if (res.Canceled || res.FileInfo == null)
            {
                return;
            }

            _lastOpenDirectory = res.FileInfo.DirectoryName;
            await AddCameraPreviewAsync(res.FileInfo);
        }

        private async Task AddCameraPreviewAsync(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException(nameof(fileInfo));
            }

            // The loaded image is disposed at the end of this block, after the preview has been
            // built from it and added.
            using (var image = await Mediator.Send(new LoadImageFromFile(fileInfo.FullName)).ConfigureAwait(true))
            {
                var newCamPreview = new FileCameraPreviewViewModel(fileInfo, image.ToWritableBitmap(), image.Size)
                                    {
                                        Selected = true
                                    };
                AddCameraPreview(newCamPreview);
            }

            // Only selected previews count: three previews with two selected give a multi-camera
            // setup, while one selected does not.
            IsMultipleCameraSetup = CameraPreviews.Count(o => o.Selected) > 1;
            // Without multi-camera support in the license, the add command is disabled after the
            // first camera.
            CanAddNewCamera = IsMultiCameraSupportedByLicense;
        }

        public void AddCameraPreview(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException(nameof(fileInfo));
            }

            // The task is not awaited, so this method returns before the preview exists.
            AddCameraPreviewAsync(fileInfo).WithLogger(Log, DialogService);
        }

        #endregion
        public Method2dConfigDto CreateDto()
        {
            // Both fields get the same value because MethodName reads CalibrationName.
            var method = new Method2dConfigDto
                         {
                             CalibrationName = CalibrationName,
                             MethodName = MethodName
                         };

            return method;
        }

        private async Task RemoveCameraAsync(FileCameraPreviewViewModel camPreview)
        {
            if (camPreview == null)
            {
                throw new ArgumentNullException(nameof(camPreview));
            }

            var res = await DialogService.ShowQuestion(Strings.RemoveCamera, Strings.RemoveCameraQuestion).ConfigureAwait(true);
            // A negative answer keeps the preview and the flags as they are.
            if (res.IsNegative())
            {
                return;
            }

            RemoveCameraPreview(camPreview);

            IsMultipleCameraSetup = CameraPreviews.Count(o => o.Selected) > 1;
            // After a removal, adding is re-enabled regardless of the license, since fewer cameras
            // remain.
            CanAddNewCamera = true;
        }

        /// <summary>
        /// Checks run in order, and the first that fails decides the result: missing name, then a
        /// clash with a calibration id, then a clash with a method name; null means valid. For
        /// example, "Line A" fails when "line a" already exists.
        /// </summary>
        protected override string GetNameValidationError(IList<string> existingCalibrationIds)
        {
            if (string.IsNullOrWhiteSpace(MethodName))
            {
                return Strings.MethodNameMissing;
            }

            // A null list skips the calibration-id check.
            if (existingCalibrationIds != null && existingCalibrationIds.Contains(CalibrationName, StringComparer.InvariantCultureIgnoreCase))
            {
                return Calibration.Resources.Strings.CalibrationNameAlreadyExists;
            }

            // Method names are compared case-insensitively against the 2D methods loaded on the
            // first activation; a name differing only in case counts as a duplicate.
            if (_existingMethodNames.Contains(MethodName, StringComparer.InvariantCultureIgnoreCase))
            {
                return Strings.MethodNameAlreadyExists;
            }

            return null;
        }

        #region Overrides of StepperWizardPageViewModel<SharedMethod2dWizardData>

        /// <summary>
        /// Resets the step for reuse: adding is enabled, the name is cleared (which also clears the
        /// calibration name), and the duplicate list stays empty until the next initializing
        /// activation.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            CanAddNewCamera = true;
            MethodName = null;
            _existingMethodNames = new List<string>();
        }

        #endregion

        #endregion

        #region Implementation of IOfflineMethodConfigurationStepVm

        /// <summary>
        /// Forwards subscriptions to the class's CameraPreviewRemoved event, so handlers attached
        /// through the interface and through the class share one invocation list.
        /// </summary>
        event EventHandler IOfflineMethodConfigurationStepVm.CameraPreviewRemoved
        {
            add => CameraPreviewRemoved += value;
            remove => CameraPreviewRemoved -= value;
        }

        #endregion
    }
}
