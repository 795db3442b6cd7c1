/*
 * Manages a panel that stores a high-speed record into the camera's internal storage, clears that
 * storage and picks an image source for each selector. OnActivateAsync asks whether internal
 * storage is supported. Only if it is, the panel builds one selector view model per storage info
 * item and reads the recorded image count. Recorder notifications refresh the running flag and the
 * count. The store and clear commands are enabled from _lastRecordedImageCount and the selectors'
 * indices, and both commands rebuild the selectors after they succeed. Changing a selector sends
 * that selector's position and index, and the index is reset to 0 if the change fails.
 * OnDeactivateAsync unsubscribes and resets the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Application.Requests.HighSpeed.Notifications;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Measurement.ViewModels.HighSpeed
{
	public class HighSpeedStorageControlPanelViewModel : IHighSpeedStorageControlPanelViewModel
	{
		private readonly IDialogService _dialogService;
		private readonly IMediator _mediator;
		/// <summary>
		/// This holds the last count read from the mediator, and a value of zero disables storing.
		/// </summary>
		private int _lastRecordedImageCount;
		/// <summary>
		/// This is set while a source change runs, so selector property changes caused by that
		/// change, such as the reset to 0 on failure, do not start another change.
		/// </summary>
		private bool _imageSourceChanging;
		private bool _is3D;
		private string _methodId;
		private bool _isActivated;
		private bool _isInternalStorageSupported;
		private bool _isRecordingRunning;
		/// <summary>
		/// The list starts empty so the derived flags can be evaluated before activation. With no
		/// selectors, All returns true and Any returns false.
		/// </summary>
		private IReadOnlyList<HighSpeedImageSourceSelectorViewModel> _imageSourceSelectorVms = Array.Empty<HighSpeedImageSourceSelectorViewModel>();
		private bool _isRecordStored;

		public bool IsActivated
		{
			get => _isActivated;
			set
			{
				if (_isActivated == value)
					return;

				_isActivated = value;
				OnPropertyChanged();
			}
		}

		public string MethodId
		{
			get => _methodId;

			set
			{
				if (string.Equals(_methodId, value, StringComparison.Ordinal))
					return;

				_methodId = value;
				OnPropertyChanged();
			}
		}

		public bool Is3D
		{
			get => _is3D;
			set
			{
				if (_is3D == value)
					return;

				_is3D = value;
				OnPropertyChanged();
			}
		}

		public bool IsInternalStorageSupported
		{
			get => _isInternalStorageSupported;
			private set
			{
				if (_isInternalStorageSupported == value)
					return;

				_isInternalStorageSupported = value;
				OnPropertyChanged();
			}
		}

		public bool IsRecordingRunning
		{
			get => _isRecordingRunning;
			private set
			{
				if (_isRecordingRunning == value)
					return;

				_isRecordingRunning = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// This is true when every selector is at index 0, and also when there are no selectors.
		/// </summary>
		public bool IsImageMemorySelected => ImageSourceSelectorVms.All(vm => vm.SelectedImageSourceIndex == 0);

		public bool IsRecordStored
		{
			get => _isRecordStored;
			private set
			{
				if (_isRecordStored == value)
					return;

				_isRecordStored = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Example: 120 recorded images with all selectors at 0 enables storing, while 0 images or
		/// any selector above 0 disables it.
		/// </summary>
		private bool CanStoreToCamera => _lastRecordedImageCount > 0 && IsImageMemorySelected;

		public IReadOnlyList<HighSpeedImageSourceSelectorViewModel> ImageSourceSelectorVms
		{
			get => _imageSourceSelectorVms;
			private set
			{
				if (Equals(_imageSourceSelectorVms, value))
					return;

				_imageSourceSelectorVms = value;
				// The derived flags depend on the selector list, so they are raised whenever the
				// list is replaced.
				OnPropertyChanged(nameof(IsImageMemorySelected));
				OnPropertyChanged(nameof(CanStoreToCamera));
				OnPropertyChanged(nameof(CanClearCameraStorage));
				OnPropertyChanged();
			}
		}

		public ICommand StoreToCameraCommand { get; }

		/// <summary>
		/// Clearing needs all selectors at index 0 and at least one selector that offers more than
		/// one source item.
		/// </summary>
		private bool CanClearCameraStorage => IsImageMemorySelected && ImageSourceSelectorVms.Any(vm => vm.ImageSourceItems.Count > 1);
		public ICommand ClearCameraStorageCommand { get; }

		public HighSpeedStorageControlPanelViewModel(IDialogService dialogService, IMediator mediator)
		{
			_dialogService = dialogService;
			_mediator = mediator;

			// ObservesProperty re-queries CanExecute whenever a change named CanStoreToCamera is
			// raised, which is why the code raises that name after each change to its inputs.
			StoreToCameraCommand =
				new DelegateCommand(() => OnStoreToCameraAsync().WithLogger(Log, dialogService), () => CanStoreToCamera).ObservesProperty(() => CanStoreToCamera);
			ClearCameraStorageCommand =
				new DelegateCommand(() => OnClearCameraStorageAsync().WithLogger(Log, dialogService), () => CanClearCameraStorage).ObservesProperty(() => CanClearCameraStorage);
		}

		public async Task OnActivateAsync()
		{
			try
			{
				// When storage is unsupported nothing else is loaded, so the selector list stays
				// empty and the count stays at its last value, 0 after a deactivation.
				var isSupported = await _mediator.Send(new GetIsHighSpeedStorageSupported());
				IsInternalStorageSupported = isSupported;

				if (IsInternalStorageSupported)
				{
					await RefreshImageSourceSelectorVms();

					var recordedImageCount = await _mediator.Send(new GetHighSpeedRecordedImageCount());
					_lastRecordedImageCount = recordedImageCount;
					OnPropertyChanged(nameof(CanStoreToCamera));
				}
			}
			finally
			{
				// The subscription is in finally so notifications still arrive if a query fails.
				// The handler ignores them when storage is unsupported.
				EventNotifier.SubscribeUi<HighSpeedRecorderNotification>(OnRecorderNotification);
			}
		}

		public Task OnDeactivateAsync()
		{
			IsRecordStored = false;
			_lastRecordedImageCount = 0;
			OnPropertyChanged(nameof(CanStoreToCamera));
			EventNotifier.Unsubscribe<HighSpeedRecorderNotification>(OnRecorderNotification);

			// Handlers are detached before the list is replaced, so the discarded selectors no
			// longer trigger source changes.
			foreach (var vm in ImageSourceSelectorVms)
				vm.PropertyChanged -= ImageSourceSelectorOnPropertyChanged;

			ImageSourceSelectorVms = Array.Empty<HighSpeedImageSourceSelectorViewModel>();
			return Task.CompletedTask;
		}

		private void OnRecorderNotification(HighSpeedRecorderNotification ntx)
		{
			if (!IsInternalStorageSupported)
				return;

			OnRecorderNotificationAsync(ntx).WithLogger(Log);
		}

		private async Task OnRecorderNotificationAsync(HighSpeedRecorderNotification ntx)
		{
			IsRecordingRunning = ntx.IsRunning;
			// Every recorder notification clears IsRecordStored, whether recording started or
			// stopped.
			IsRecordStored = false;
			var recordedImageCount = await _mediator.Send(new GetHighSpeedRecordedImageCount());
			_lastRecordedImageCount = recordedImageCount;
			OnPropertyChanged(nameof(CanStoreToCamera));
		}

		private async Task OnStoreToCameraAsync()
		{
			// If the mediator reports that storing is not possible, a warning is shown and no
			// store request is sent.
			var canStore = await _mediator.Send(new GetCanStoreHighSpeedRecordToCamera());
			if (!canStore)
			{
				await _dialogService.ShowInfo(Strings.Warning, Measurement.Resources.Strings.CannotStoreRecordWarning);
				return;
			}

			using (_dialogService.ShowProgressDialog(Measurement.Resources.Strings.StoringRecord))
			{
				await _mediator.Send(new StoreHighSpeedRecordToCamera());
			}

			// These steps run only after the store request completes. If the request throws, the
			// flag, the refresh and the success message are skipped.
			IsRecordStored = true;
			await RefreshImageSourceSelectorVms();
			await _dialogService.ShowInfo(Strings.Info, Measurement.Resources.Strings.RecordStoredSuccessfully);
		}

		private async Task OnClearCameraStorageAsync()
		{
			var answer = await _dialogService.ShowQuestion(Strings.Warning, Measurement.Resources.Strings.ClearCameraStorageQuestion);
			if (answer.IsNegative())
				return;

			using (_dialogService.ShowProgressDialog(Measurement.Resources.Strings.ClearingStorage))
			{
				await _mediator.Send(new ClearHighSpeedCameraStorage());
			}

			await RefreshImageSourceSelectorVms();
			await _dialogService.ShowInfo(Strings.Info, Measurement.Resources.Strings.StorageClearedSuccessfully);
		}

		private async Task RefreshImageSourceSelectorVms()
		{
			var info = await _mediator.Send(new GetHighSpeedStorageInfo());

			// The old selectors are detached first, so the handler is attached only to the current
			// set.
			foreach (var vm in ImageSourceSelectorVms)
				vm.PropertyChanged -= ImageSourceSelectorOnPropertyChanged;

			// One selector is built per storage info item, and its position in this array is the
			// id sent in TryChangeHighSpeedImageSource.
			var vms = info.Select(item => new HighSpeedImageSourceSelectorViewModel(item)).ToArray();
			foreach (var vm in vms)
				vm.PropertyChanged += ImageSourceSelectorOnPropertyChanged;

			ImageSourceSelectorVms = vms;
			OnPropertyChanged(nameof(CanStoreToCamera));
			OnPropertyChanged(nameof(CanClearCameraStorage));
		}

		private void ImageSourceSelectorOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The handler reacts to any property change of a selector, not only its index. Changes
			// raised while a change is already running are ignored.
			if (_imageSourceChanging)
				return;

			var imageSourceSelectorVm = (HighSpeedImageSourceSelectorViewModel) sender;
			ChangeImageSourceAsync(imageSourceSelectorVm).WithLogger(Log);
		}

		private async Task ChangeImageSourceAsync(HighSpeedImageSourceSelectorViewModel vm)
		{
			try
			{
				_imageSourceChanging = true;
				// The sender's position in the list is found by reference and used as the request
				// id. If the sender is not in the current list, no request is sent.
				for (int id = 0; id < ImageSourceSelectorVms.Count; id++)
				{
					var itemVm = ImageSourceSelectorVms[id];
					if (ReferenceEquals(itemVm, vm))
					{
						bool success;
						using (_dialogService.ShowProgressDialog(Measurement.Resources.Strings.ChangingImageSource))
						{
							success = await _mediator.Send(new TryChangeHighSpeedImageSource(id, vm.SelectedImageSourceIndex));
						}

						if (!success)
						{
							await _dialogService.ShowInfo(Strings.Warning, Measurement.Resources.Strings.ImageSourceChangeFailed);
							// If this reset raises PropertyChanged, the flag set above stops it
							// from starting a second change.
							vm.SelectedImageSourceIndex = 0;
						}

						break;
					}
				}

				// These are raised after the change so both commands re-check the new indices.
				OnPropertyChanged(nameof(CanStoreToCamera));
				OnPropertyChanged(nameof(CanClearCameraStorage));
			}
			finally
			{
				_imageSourceChanging = false;
			}
		}

		private static readonly ILogger Log = LogManager.GetLogger(typeof(HighSpeedStorageControlPanelViewModel));
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			var e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
			PropertyChanged?.Invoke(this, e);
		}
	}
}
