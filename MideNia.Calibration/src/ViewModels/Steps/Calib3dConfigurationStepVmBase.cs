/*
 * A wizard step in which the user builds stereo camera pairs from the live previews of connected
 * cameras for a 3D calibration. It does this either from scratch or, when SharedData names an
 * original calibration, starting from that calibration's pairs. Activation subscribes to
 * notifications and activates the device control. On first initialization it loads camera ids, the
 * original pairs, calibration defaults and the license flag, then builds previews and pairs, and
 * finally hooks the UI timer whose ticks copy the latest camera images into the previews.
 * SelectCamera, RemovePair and the Replace methods edit the pairs, and CameraPairMonitor's
 * OrderChanged sets the order kept in SortedCameraPairs. A committed deactivation turns that
 * ordered list into SelectedPairInfo, and Cleanup resets the step for reuse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using Dragablz;
using GalriNor.Types;
using GalriNor.Types.Wpf;
using MaterialDesignThemes.Wpf;
using MediatR;
using Prism.Commands;
using Sentinel.Licensing;
using Sentinel.Licensing.Messages;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps
{
	/// <summary>
	/// Keeps pairs in two lists: _cameraPairs in creation order, used for selection and validation,
	/// and SortedCameraPairs in the order reported by CameraPairMonitor, which is the order
	/// committed on deactivation.
	/// </summary>
	public abstract class Calib3dConfigurationStepVmBase<T> : CalibConfigurationVmBase<T>, ICalib3dConfigurationStepVm 
        where T : class, ISharedCalibration3dWizardData
	{
		private readonly IUiUpdateTimer _uiTimer;
		private readonly ILicenseManager _licenseManager;
		private readonly ObservableCollection<CameraPreviewViewModel> _cameraPreviews = new ObservableCollection<CameraPreviewViewModel>();
        private readonly ObservableCollection<CameraPairViewModel> _cameraPairs = new ObservableCollection<CameraPairViewModel>();
        /// <summary>
        /// Replaced as a whole on OrderChanged; SelectCamera seeds it only when the first pair is
        /// created, so later pairs added there reach it through the monitor's next OrderChanged.
        /// </summary>
        private IList<CameraPairViewModel> _sortedCameraPairs = new List<CameraPairViewModel>();
        /// <summary>
        /// Set when a preview update throws; every later tick returns early until a
        /// MessageQueueDismissedNotification clears it, so one failure is reported once instead of
        /// on each tick.
        /// </summary>
        private bool _loopErrorOccurred;
        
        protected IList<CameraPairViewModel> SortedCameraPairs
        {
            get => _sortedCameraPairs;
            private set
            {
	            // List<T> does not override Equals, so this is a reference check: a new list with
	            // the same items still raises the change.
	            if (Equals(_sortedCameraPairs, value))
					return;

	            _sortedCameraPairs = value;
	            OnPropertyChanged(nameof(SortedCameraPairs));
            }
        }

        public HorizontalPositionMonitor CameraPairMonitor { get; } = new HorizontalPositionMonitor();

        protected Calib3dConfigurationStepVmBase(IMediator mediator, 
            IUiUpdateTimer uiTimer, 
            StepperWizardSharedDataLocator dataLocator, 
            IDialogService dialogService, 
            ILicenseManager licenseManager, 
            IDeviceControlViewModel deviceControlViewModel)
            :base(mediator, dataLocator, dialogService)
		{
			_uiTimer = uiTimer;
            _licenseManager = licenseManager;
	        // Read-only views over the private collections; all edits go through the private
	        // fields and the views reflect them.
	        CameraPreviews = new ReadOnlyObservableCollection<CameraPreviewViewModel>(_cameraPreviews);
	        CameraPairs = new ReadOnlyObservableCollection<CameraPairViewModel>(_cameraPairs);
	        CameraPairMonitor.OrderChanged += CameraPairMonitorOnOrderChanged;
            DeviceControlViewModel = deviceControlViewModel;
            SelectCameraCommand = new DelegateCommand<CameraPreviewViewModel>(SelectCamera);
            RemovePairCommand = new DelegateCommand<CameraPairViewModel>(RemovePair);
		}

		public DelegateCommand<CameraPreviewViewModel> SelectCameraCommand { get; }

		public DelegateCommand<CameraPairViewModel> RemovePairCommand { get; }

		public ReadOnlyObservableCollection<CameraPreviewViewModel> CameraPreviews { get; }

		public ReadOnlyObservableCollection<CameraPairViewModel> CameraPairs { get; }

		public IDeviceControlViewModel DeviceControlViewModel { get; }

		public bool IsCreationOfNew => !IsModificationOfExisting;

        private bool _isModificationOfExisting;
        public bool IsModificationOfExisting
        {
	        get => _isModificationOfExisting;
	        private set
	        {
		        if (_isModificationOfExisting == value)
			        return;

		        _isModificationOfExisting = value;
		        // IsCreationOfNew and CanAddNewPair are computed from this value, so their change
		        // notifications are raised here.
		        OnPropertyChanged(nameof(IsCreationOfNew));
		        OnPropertyChanged(nameof(CanAddNewPair));
		        OnPropertyChanged(nameof(IsModificationOfExisting));
	        }
        }
        
        /// <summary>
        /// True only when no pair is waiting for its second camera, a new calibration is being
        /// created, and the license allows several pairs or none exist yet; e.g. without the
        /// multi-camera license and with one complete pair this is false. Being computed, it needs
        /// an explicit notification after any pair edit.
        /// </summary>
        public bool CanAddNewPair => CameraPairs.All(item => item.IsComplete) && IsCreationOfNew && (IsMultiCameraSupportedByLicense || CameraPairs.Count == 0);

        private bool _isMultiCameraSupportedByLicense;
        private bool IsMultiCameraSupportedByLicense
        {
	        get => _isMultiCameraSupportedByLicense;
	        set
	        {
		        if (_isMultiCameraSupportedByLicense == value)
			        return;

		        _isMultiCameraSupportedByLicense = value;
		        OnPropertyChanged(nameof(CanAddNewPair));
		        OnPropertyChanged(nameof(IsMultiCameraSupportedByLicense));
	        }
        }

        /// <summary>
        /// Filled on a committed deactivation and cleared by Cleanup.
        /// </summary>
        private IReadOnlyList<ICameraInfo> _selectedPairInfo;
        public IReadOnlyList<ICameraInfo> SelectedPairInfo
        {
	        get => _selectedPairInfo;
	        private set
	        {
			    if (Equals(_selectedPairInfo, value))
				    return;

		        _selectedPairInfo = value;
		        OnPropertyChanged(nameof(SelectedPairInfo));
		    }
        }

        // The step's hints: an icon, an instruction and a warning.
        private PackIconKind _stepHintIconKind;
        public PackIconKind StepHintIconKind
        {
	        get => _stepHintIconKind;
	        private set
	        {
		        _stepHintIconKind = value;
		        OnPropertyChanged(nameof(StepHintIconKind));
	        }
        }

        private string _stepInstructionHintText;
        public string StepInstructionHintText
        {
	        get => _stepInstructionHintText;
	        private set
	        {
		        _stepInstructionHintText = value;
		        OnPropertyChanged(nameof(StepInstructionHintText));
	        }
        }

        private string _stepWarningHintText;
        public string StepWarningHintText
        {
	        get => _stepWarningHintText;
	        private set
	        {
		        _stepWarningHintText = value;
		        OnPropertyChanged(nameof(StepWarningHintText));
	        }
        }

        protected override bool ConfirmDiscard { get => false; }

        protected override GetAllCalibrationNamesBase CreateGetAvailableCalibrationNamesRequest()
        {
            return new GetAllCalibrationNames3D();
		}

		protected override GetCameraCalibrationInfoBase CreateGetCameraCalibrationInfoRequest(string calibrationId)
		{
			return new GetCameraCalibrationInfo3D(calibrationId, true, false);
		}

        /// <summary>
        /// If an incomplete pair exists, the clicked camera completes it, unless it is that pair's
        /// own first camera; otherwise a new pair is started with it when CanAddNewPair allows.
        /// CanAddNewPair blocks a new pair while one is incomplete, so SingleOrDefault sees at most
        /// one such pair via this path. A camera already used in another pair is accepted here;
        /// GetValidationErrors reports duplicate pairs.
        /// </summary>
        public void SelectCamera(CameraPreviewViewModel vm)
        {
	        var selectedSecondCam = _cameraPairs.SingleOrDefault(pair => pair.SecondCameraVm == null);
	        if (selectedSecondCam != null)
	        {
				if(selectedSecondCam.FirstCameraVm == vm)
					return;
				
		        selectedSecondCam.SecondCameraVm = vm;
	        }
			else
			{
				if (!CanAddNewPair)
					return;

				var pair = new CameraPairViewModel(vm, null);
				_cameraPairs.Add(pair);
				// Only the first pair seeds the sorted list.
				if (_cameraPairs.Count == 1)
					SortedCameraPairs = _cameraPairs.ToList();
			}

	        vm.Selected = true;

			OnPropertyChanged(nameof(CanAddNewPair));
        }

		/// <summary>
		/// Picking the pair's current second camera swaps the two instead of pairing a camera with
		/// itself. Otherwise both the old and new camera have Selected recomputed from all pairs,
		/// so the old one stays selected if another pair still uses it.
		/// </summary>
		public void ReplaceFirstCameraOfPair(CameraPairViewModel pairVm, CameraPreviewViewModel newCameraVm)
        {
	        if (pairVm.FirstCameraVm == newCameraVm)
		        return;

			if (pairVm.SecondCameraVm == newCameraVm)
			{
				pairVm.SwapCameras();
				return;
			}

	        var prev = pairVm.FirstCameraVm;
	        pairVm.FirstCameraVm = newCameraVm;

			UpdateCameraSelected(prev);
			UpdateCameraSelected(newCameraVm);
        }

        public void ReplaceSecondCameraOfPair(CameraPairViewModel pairVm, CameraPreviewViewModel newCameraVm)
		{
			if (pairVm.SecondCameraVm == newCameraVm)
				return;

			if (pairVm.FirstCameraVm == newCameraVm)
			{
				pairVm.SwapCameras();
				return;
			}

			var prev = pairVm.SecondCameraVm;
			pairVm.SecondCameraVm = newCameraVm;

			// The previous second camera is null when the pair was still incomplete.
			if(prev != null)
				UpdateCameraSelected(prev);
			UpdateCameraSelected(newCameraVm);
		}

		/// <summary>
		/// Subscriptions and the timer hook run on every activation; the data loading runs only
		/// when initialize is true.
		/// </summary>
		protected override async Task OnActivateAsync(bool initialize)
		{
			EventNotifier.Subscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);

            await DeviceControlViewModel.OnActivateAsync().ConfigureAwait(true);

			if (initialize)
			{
				StepHintIconKind = PackIconKind.LightbulbOn;
				StepInstructionHintText = Strings.WizardCameraPairCreationStepHint;
                
                var connectedCameraIds = await Mediator.Send(new GetConnectedCameraIds(true)).ConfigureAwait(true);

				IReadOnlyList<(string, string)> selectedCameraPairIds = null;
				// Modifying an existing calibration: its stereo entries give the pairs to rebuild.
				if (SharedData.OriginalCalibrationId != null)
				{
					var originalCalib =
						await Mediator.Send(new GetCameraCalibrationInfo3D(SharedData.OriginalCalibrationId, true, false)).ConfigureAwait(true);
					selectedCameraPairIds = originalCalib.GetCameraInfos().OfType<StereoCameraInfoDto>().Select(cam => (cam.FirstCameraInfo.CameraId, cam.SecondCameraInfo.CameraId)).ToArray();
					StepWarningHintText = Strings.WizardCameraPairCreationModifyingCalibrationHint;
					// As in the 2D step: the original calibration's name, which also picks each camera's model below.
					CalibrationName = SharedData.OriginalCalibrationId;
					IsModificationOfExisting = true;
                }

				// The previews read the grid settings, so the defaults are loaded first.
				await InitializeCalibrationDefaultsAsync().ConfigureAwait(true);

				// Initializing "IsMultiCameraSupportedByLicense" with breaking MVVM architecture
				// because making initialization in constructor will be working item of Calibrator,
				// and making initialization in every single handler again pain for us
				// We need express solution, so this is our way
				var licenseInfo = _licenseManager.LicenseInfo;
			    IsMultiCameraSupportedByLicense = licenseInfo.Is2PlusModuleEnabled()
			                                      && licenseInfo.GetModuleAvailableCount(CalculatorModulesType.Freeform) == null;
				
				await InitializeCameraPreviews(connectedCameraIds, selectedCameraPairIds).ConfigureAwait(true);
			}
			
			// Hooked last, so ticks only see previews that already exist; the weak handler does
			// not keep this view model alive through the timer.
			WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(_uiTimer, nameof(_uiTimer.Tick), UiTimerOnTick);
		}

		/// <summary>
		/// GetExistingCameraModels returns one entry per camera in the same order as camInfos, so
		/// index i of both refers to the same camera; the length check guards that pairing. A null
		/// entry leaves the preview without models and without a selected model.
		/// </summary>
		private async Task InitializeCameraPreviews(IReadOnlyList<string> connectedCameraIds,
			IReadOnlyList<(string, string)> selectedCameraPairIds)
		{
			var calibrationSettings = GetCalibrationSettings();

			var camInfos = await Mediator.Send(new GetOpenCameraInfo(connectedCameraIds)).ConfigureAwait(true);
            var camInfoIds = camInfos.Select(o => (o.Id, o.ModelName)).ToArray();
			var cameraModelsForAllCameras = await GetExistingCameraModels(camInfoIds).ConfigureAwait(true);

			if(camInfos.Count != cameraModelsForAllCameras.Length)
				throw new InvalidOperationException("Logic error: camInfos.Count != cameraModelsForAllCameras.Length");

			for (var i = 0; i < camInfos.Count; i++)
			{
				var camInfo = camInfos[i];
				var cameraModels = cameraModelsForAllCameras[i]?.ToList();

				var previewVm = new CameraPreviewViewModel(camInfo,
					cameraModels,
					calibrationSettings.GridInfo.IsGridFiducial)
				{
					Selected = selectedCameraPairIds != null, // Select all cameras if we modifying existing calibration
					SelectedCameraModel = cameraModels?.FirstOrDefault(o => o.Id == CalibrationName)
				};

				_cameraPreviews.Add(previewVm);
			}

			if (selectedCameraPairIds != null)
			{
				foreach (var pairId in selectedCameraPairIds)
				{
					// Single throws if a camera of an original pair is not among the opened
					// previews.
					var firstCamera = _cameraPreviews.Single(item => item.Id == pairId.Item1);
					var secondCamera = _cameraPreviews.Single(item => item.Id == pairId.Item2);
					var pair = new CameraPairViewModel(firstCamera, secondCamera);
					_cameraPairs.Add(pair);
					// Rebuilt pairs go into both lists in the original calibration's order.
					SortedCameraPairs.Add(pair);
				}
            }
        }

		/// <summary>
		/// Undoes what activation hooked. On commit, each pair in monitor order becomes a DTO, and
		/// a pair that yields none, such as an incomplete one, stops the commit with an exception.
		/// </summary>
		protected override async Task OnDeactivateAsync(bool commit)
        {
			WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(_uiTimer, nameof(_uiTimer.Tick), UiTimerOnTick);
			EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
			
			DeviceControlViewModel.IsActivated = false;
			await DeviceControlViewModel.OnDeactivateAsync().ConfigureAwait(true);

			if (commit)
			{
				SelectedPairInfo = SortedCameraPairs.Select(o => o.GetCameraInfoDto() 
				                                                 ?? throw new InvalidOperationException("Logic error - Camera pairs should be completed.")).ToArray();
			}
        }

        protected override bool IsResetAoiRequired { get => true; }

		protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.RequiresEnabled;
		

		/// <summary>
		/// A new calibration requests all connected cameras; a modified one requests the distinct
		/// cameras of its stereo pairs, e.g. pairs (A,B) and (B,C) give A, B, C.
		/// </summary>
		protected override async Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
		{
			if (SharedData.OriginalCalibrationId == null)
			{
				return await Mediator.Send(new GetConnectedCameraIds(false))
					.ConfigureAwait(true);
			}

			var info = await Mediator.Send(new GetCameraCalibrationInfo3D(SharedData.OriginalCalibrationId, true, false)).ConfigureAwait(true);
			return info.GetCameraInfos().OfType<StereoCameraInfoDto>()
				.SelectMany(cam => cam.GetCameraIds())
				.Distinct()
				.ToList();
		}

		/// <summary>
		/// Collects one line per failed rule; an empty string means the configuration is valid. The
		/// base text is appended as is, without an added line break.
		/// </summary>
		protected override string GetValidationErrors()
		{
			var buf = new StringBuilder();

			var baseError = base.GetValidationErrors();
			if (!string.IsNullOrEmpty(baseError))
				buf.Append(baseError);

			if (CameraPreviews.Count(o => o.Selected && o.IsThermalCamera) > 1)
				buf.AppendLine(Strings.MultiThermalCameraSelected);

			if (_cameraPairs.Count == 0)
				buf.AppendLine(Strings.NoCameraSelected);

			if (_cameraPairs.Any(o => !o.IsComplete))
				buf.AppendLine(Strings.IncompletePair);

			if (_cameraPairs.Any(o => o.FirstCameraVm == o.SecondCameraVm))
				buf.AppendLine(Strings.CannotPairWithItself);

			if (_cameraPairs.Any(o => o.FirstCameraVm.HasCameraAoi || (o.SecondCameraVm?.HasCameraAoi ?? false)))
				buf.AppendLine(Strings.AOINotSupported);

			// All is true on an empty list, so with no pairs this message appears together with
			// NoCameraSelected. A pair counts as thermal if either camera is thermal.
			if (_cameraPairs.All(o => o.FirstCameraVm.IsThermalCamera || (o.SecondCameraVm?.IsThermalCamera ?? false)))
				buf.AppendLine(Strings.ThermalPairsOnly);

			// Finds identical pairs in either orientation, e.g. (A,B) and (B,A), and reports the
			// message once at most.
			for (int i = 0; i < _cameraPairs.Count; i++)
			{
				var firstPair	= _cameraPairs[i];
				bool identicalIsFound = false;
				for (int k = i + 1; k < _cameraPairs.Count; k++)
				{
					var  secondPair = _cameraPairs[k];

					if (firstPair.FirstCameraVm == secondPair.FirstCameraVm
					    && firstPair.SecondCameraVm == secondPair.SecondCameraVm
					    || firstPair.FirstCameraVm == secondPair.SecondCameraVm
					    && firstPair.SecondCameraVm == secondPair.FirstCameraVm)
					{
						identicalIsFound = true;
						break;
					}
				}

				if (identicalIsFound)
				{
					buf.AppendLine(Strings.IdenticalPairsError);
					break;
				}
			}

			// Pairs that share any camera must each have matching resolutions between their two
			// cameras; e.g. (A,B) and (B,C) fail if A and B differ in resolution. The message is
			// reported once at most.
			for (int i = 0; i < _cameraPairs.Count; i++)
			{
				var firstPair = _cameraPairs[i];
				bool identicalIsFound = false;
				for (int k = i + 1; k < _cameraPairs.Count; k++)
				{
					var secondPair = _cameraPairs[k];

					if (firstPair.FirstCameraVm ==  secondPair.FirstCameraVm
					    || firstPair.FirstCameraVm == secondPair.SecondCameraVm
					    || firstPair.SecondCameraVm == secondPair.FirstCameraVm
					    || firstPair.SecondCameraVm == secondPair.SecondCameraVm)
					{
						if (firstPair.FirstCameraVm.Resolution != firstPair.SecondCameraVm?.Resolution
						    || secondPair.FirstCameraVm.Resolution != secondPair.SecondCameraVm?.Resolution)
						{
							identicalIsFound = true;
							break;
						}
					}
				}

				if (identicalIsFound)
				{
					buf.AppendLine(Strings.WizardCalibrationConfigurationMismatchingResolutionPairs);
					break;
				}
			}

			return buf.ToString();
		}

        /// <summary>
        /// Re-enables the preview loop that a failed update stopped.
        /// </summary>
        private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
        {
	        _loopErrorOccurred = false;
        }

        /// <summary>
        /// The monitor reports its own item list; Cast throws if any item is not a
        /// CameraPairViewModel.
        /// </summary>
        private void CameraPairMonitorOnOrderChanged(object sender, OrderChangedEventArgs e)
		{
			SortedCameraPairs = e.NewOrder.Cast<CameraPairViewModel>().ToList();
		}

		/// <summary>
		/// Selection is recomputed after the pair is removed, so its cameras are deselected unless
		/// another pair still uses them.
		/// </summary>
		private void RemovePair(CameraPairViewModel vm)
        {
	        _cameraPairs.Remove(vm);
	        SortedCameraPairs.Remove(vm);

	        UpdateCameraSelected(vm.FirstCameraVm);
	        if (vm.SecondCameraVm != null)
		        UpdateCameraSelected(vm.SecondCameraVm);

			OnPropertyChanged(nameof(CanAddNewPair));
		}

        /// <summary>
        /// A camera counts as selected while any pair, complete or not, contains it.
        /// </summary>
        private void UpdateCameraSelected(CameraPreviewViewModel vm)
        {
	        vm.Selected = _cameraPairs.Any(item => vm == item.FirstCameraVm || vm == item.SecondCameraVm);
        }

        /// <summary>
        /// async void because it is an event handler; exceptions are caught inside, and the
        /// deferral is held until the images are copied or the update fails.
        /// </summary>
        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs args)
        {
            var cameraPreviews = CameraPreviews.ToList();
            if (!IsReady || cameraPreviews.Count == 0 || _loopErrorOccurred)
	            return;

            using (args.GetDeferral())
            {
                try
                {
	                // The image set is disposed when the try block ends, after its pixels have
	                // been copied into the previews.
	                using var images = await Mediator.Send(new GetLastCameraImages(true)).ConfigureAwait(true);
	                if (images == null)
		                return;

	                // Images are matched to previews by index, so a count mismatch is treated as
	                // an error and stops the loop through the catch below.
	                if(cameraPreviews.Count != images.Count)
						throw new IndexOutOfRangeException("Camera preview count and images count does not equal.");

                    for (int i = 0; i < images.Count; i++)
                    {
	                    // The first image creates a writable bitmap; later ticks copy into the
	                    // existing one instead of allocating a new bitmap each tick.
	                    var image = cameraPreviews[i].Image;
	                    if(image == null)
							cameraPreviews[i].Image = images[i].Image.ToWritableBitmap();
	                    else
		                    images[i].Image.CopyToBitmapSource(image);
                    }
                }
                catch (Exception e)
                {
					EventNotifier.Publish(new UiUpdateErrorNotification(MideNia.Common.Resources.Strings.UpdateImagesFailed + " " + e.Message));
                    Log.Error("Update camera preview image failed.", e);
                    _loopErrorOccurred = true;
				}
            }
        }

        /// <summary>
        /// Clears the mode, the committed pairs, the previews and both pair lists, so the next
        /// initializing activation rebuilds everything from fresh data.
        /// </summary>
        public override void Cleanup()
        {
	        base.Cleanup();

	        IsModificationOfExisting = false;
	        SelectedPairInfo = null;
	        _cameraPreviews.Clear();
	        _cameraPairs.Clear();
	        SortedCameraPairs.Clear();

        }
    }
}
