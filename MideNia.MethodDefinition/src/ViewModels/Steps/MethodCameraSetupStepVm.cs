/*
 * Base for method camera setup wizard steps. It wires camera and device control view models and,
 * while the step is active, pulls the latest camera images onto a method canvas on each UI timer
 * tick. It resizes the canvas and coordinate lines when the user AOI changes, and on committed
 * deactivation captures AOIs and shutter times for CreateDto. SetCanvas must come before
 * activation, property-change handling and Cleanup, which throw InvalidOperationException without
 * a canvas. Subclasses supply active indices, camera ids, initialization and coordinate updates. A
 * failed refresh pauses the image loop until the message queue is dismissed or the step is
 * activated again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Resources;
using MideNia.Common.Wizard;
using Privenex.WpfUtils.Tasks;

using GalriNor.Types.Geometry;
using MediatR;

using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace MideNia.MethodDefinition.ViewModels.Steps
{
	/// <summary>
	/// T is the wizard's shared data type, reached through SharedData by derived steps.
	/// </summary>
	public abstract class MethodCameraSetupStepVm<T> : StepperWizardPageViewModel<T>, IEditableMethodCameraSetupStepVm
		where T : class, ISharedWizardData
	{
		private readonly IUiUpdateTimer _uiTimer;
		private bool _isAntiAliasingEnabled;
		/// <summary>
		/// Set when an image refresh fails; while true, ticks skip refreshing so the same error is
		/// not published on every tick.
		/// </summary>
		private bool _loopErrorOccurred;

		/// <summary>
		/// AoIs and shutter times are captured only on committed deactivation; until then CreateDto
		/// returns null for both.
		/// </summary>
		private IReadOnlyList<Rectangle2I>? _aoIs;
		private IReadOnlyList<double>? _shutterMs;
		private ReadOnlyObservableCollection<ICoordinateSystemViewModel>? _coordinateLines;

		private bool _isAntiAliasingAvailable;
		private bool _isCoordinateSystemAvailable;

		private bool _isCoordinateSystemVisible = false;

		/// <summary>
		/// True while a modal dialog is open, taken at construction and from airspace
		/// notifications.
		/// </summary>
		private bool _isCanvasHidden;

		private IMethodCanvasView? _imageCanvas;


		/// <summary>
		/// Device indices which are valid for current method.
		/// </summary>
		protected abstract IReadOnlyList<int> ActiveCameraIndices { get; }


		protected MethodCameraSetupStepVm(
			StepperWizardSharedDataLocator dataLocator,
			IDialogService dialogService,
			IUiUpdateTimer uiTimer,
			IMediator mediator,
			ICameraControlViewModel cameraControlViewModel,
			IDeviceControlViewModel deviceControlViewModel)
			: base(dataLocator, dialogService, mediator)
		{
			_uiTimer = uiTimer ?? throw new ArgumentNullException(nameof(uiTimer));
			CameraControlViewModel = cameraControlViewModel ?? throw new ArgumentNullException(nameof(cameraControlViewModel));

			// Configures the shared camera and device controls for this step: vertical layout,
			// independent shutter, auto shutter and synchronization controls.
			CameraControlViewModel.Orientation = Orientation.Vertical;
			CameraControlViewModel.IsIndependentShutterAvailable = true;

			DeviceControlViewModel = deviceControlViewModel;
			DeviceControlViewModel.IsAutoShutterControlAvailable = true;
			DeviceControlViewModel.IsSynchronizationControlAvailable = true;

			// Current and OnActive thread safety.
			cameraControlViewModel.SetSequentialLock(NavigationSequenceAsyncLock);
			// A user AOI change resizes the canvas images and rebuilds coordinate lines through
			// OnUserAoiApplied.
			cameraControlViewModel.UserAoiChanged += (s, e) => this.OnUserAoiApplied();
			(cameraControlViewModel as INotifyPropertyChanged)!.PropertyChanged += CameraControlViewModelOnPropertyChanged;
			IsCanvasHidden = dialogService.IsDialogOpen;

			// Subscribed once for the object's lifetime, unlike the tick and message-queue
			// handlers, which are attached on each activation.
			EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(OnPossibleAirspaceProblemNotification);
		}


		public ICameraControlViewModel CameraControlViewModel { get; }

		public IDeviceControlViewModel DeviceControlViewModel { get; }

		/// <summary>
		/// A new list on each access; its order is the order passed to ActivateAllAsync and
		/// DeactivateAllAsync.
		/// </summary>
		private IReadOnlyList<IActivatableViewModel> ActivatableViewModels =>
		[
						CameraControlViewModel,
						DeviceControlViewModel
		];

		/// <summary>
		/// Coordinate lines to be shown over the image.
		/// </summary>
		public ReadOnlyObservableCollection<ICoordinateSystemViewModel>? CoordinateLines
		{
			get => _coordinateLines;
			protected set
			{
				if (Equals(_coordinateLines, value))
				{
					return;
				}

				_coordinateLines = value;
				this.OnPropertyChanged();
			}
		}

		public bool IsAntiAliasingAvailable
		{
			get => _isAntiAliasingAvailable;
			private set
			{
				if (_isAntiAliasingAvailable == value)
				{
					return;
				}

				_isAntiAliasingAvailable = value;
				this.OnPropertyChanged();
			}
		}

		public bool IsAntiAliasingEnabled
		{
			get => _isAntiAliasingEnabled;
			set
			{
				if (_isAntiAliasingEnabled == value)
				{
					return;
				}

				_isAntiAliasingEnabled = value;
				OnPropertyChanged();
				// The camera command is sent without awaiting and failures are only logged;
				// Cleanup writes the backing field directly, so no command is sent there.
				Mediator.Send(new SetCameraAntiAliasing(value)).WithLogger(Log);
			}
		}

		public bool IsCoordinateSystemAvailable
		{
			get => _isCoordinateSystemAvailable;
			protected set
			{
				if (_isCoordinateSystemAvailable == value)
				{
					return;
				}

				_isCoordinateSystemAvailable = value;
				OnPropertyChanged();
			}
		}

		public bool IsCoordinateSystemVisible
		{
			get => _isCoordinateSystemVisible;
			set
			{
				if (_isCoordinateSystemVisible == value)
				{
					return;
				}

				_isCoordinateSystemVisible = value;
				OnPropertyChanged();
			}

		}


		public bool IsCanvasHidden
		{
			get => _isCanvasHidden;
			private set
			{
				if (_isCanvasHidden == value)
				{
					return;
				}

				_isCanvasHidden = value;
				this.OnPropertyChanged();
			}
		}

		protected override bool ConfirmDiscard => false;

		protected override bool IsResetAoiRequired => true;

		public IMethodCanvasView? ImageCanvas
		{
			get => _imageCanvas;
			private set
			{
				if (Equals(_imageCanvas, value))
				{
					return;
				}

				_imageCanvas = value;
				this.OnPropertyChanged();
			}
		}


		/// <summary>
		/// Must be called before activation; most members throw without a canvas.
		/// </summary>
		public void SetCanvas(IMethodCanvasView imageCanvas)
		{
			ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));
		}

		protected override async Task OnActivateAsync(bool initialize)
		{
			if (ImageCanvas is null)
			{
				throw new InvalidOperationException("Logic error - image canvas must be initialized.");
			}

			try
			{
				// Zero requested cameras throws before any control is activated.
				IReadOnlyList<string> cameraIds = await GetAllRequestedCameraIds();
				int cameraCount = cameraIds.Count;
				if (cameraCount == 0)
				{
					throw new InvalidOperationException("At least one camera must be selected.");
				}

				await ActivatableViewModels.ActivateAllAsync();

				if (initialize)
				{
					bool isAntiAliasingSupported = await Mediator.Send(new IsCameraAntiAliasingSupported());
					IsAntiAliasingAvailable = isAntiAliasingSupported;
					// Raised so the view re-reads the enabled flag together with the new
					// availability.
					OnPropertyChanged(nameof(IsAntiAliasingEnabled));

					// The subclass setup runs only on the initializing activation, after the
					// controls are active.
					await InitializeAsync();
				}

				bool isSpecimenCentered = await Mediator.Send(new IsCameraAoiOffsetSupported());
				// When the cameras support AOI offsets, the canvas is told the AOI is not
				// centered, and the reverse.
				ImageCanvas.IsAoiCentered = !isSpecimenCentered;
			}
			finally
			{
				// Runs even if activation throws, so the tick and queue handlers are always
				// attached and the error flag reset; OnDeactivateAsync removes them.
				EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
				WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(
					source: _uiTimer,
					eventName: nameof(IUiUpdateTimer.Tick),
					handler: UiTimerOnTick);
				_loopErrorOccurred = false;
			}
		}


		protected override async Task OnDeactivateAsync(bool commit)
		{
			// Handlers are removed first so no new image refresh starts while the step
			// deactivates.
			WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(
				source: _uiTimer,
				eventName: nameof(IUiUpdateTimer.Tick),
				handler: UiTimerOnTick);

			EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);

			if (commit)
			{
				// A running AOI application is awaited and any pending one applied, so the
				// captured AOIs and shutter times match the cameras.
				await CameraControlViewModel.WaitForRunningAoiApplication();
				await CameraControlViewModel.ApplyAoiIfNeeded();

				_aoIs = CameraControlViewModel.CurrentCameraAoIs;
				_shutterMs = CameraControlViewModel.ShutterMs;
			}

			await ActivatableViewModels.DeactivateAllAsync();
		}


		protected override string GetValidationErrors()
		{
			// This step never reports validation errors.
			return string.Empty;
		}


		protected virtual void CameraControlViewModelOnPropertyChanged(
			object? sender,
			PropertyChangedEventArgs e)
		{
			if (ImageCanvas is null)
			{
				throw new InvalidOperationException("Logic error - image canvas must be initialized.");
			}

			if (e.PropertyName == nameof(ICameraControlViewModel.IsAoiControlActive))
			{
				ImageCanvas.ShowAoiControl = CameraControlViewModel.IsAoiControlActive;
			}
		}


		/// <summary>
		/// Resizes the canvas arrays to the new AOI sizes, then refreshes the coordinate lines
		/// without awaiting and only logs failures.
		/// </summary>
		private void OnUserAoiApplied()
		{
			if (ImageCanvas is null)
			{
				throw new InvalidOperationException("Logic error - image canvas must be initialized.");
			}

			IReadOnlyList<Size2I> AoISizesOfActiveCameras = GetCurrentAoISizeOfActiveCameras();
			ImageCanvas.InitializeImages(AoISizesOfActiveCameras, false);
			UpdateCoordinateSystemAsync().WithLogger(Log);
		}


		public abstract void AdjustUserAoi(IReadOnlyList<Rectangle2I> aois);


		/// <summary>
		/// Gain is always null; ShutterMs and AoIs come from the last committed deactivation, the
		/// other values from the live controls and canvas.
		/// </summary>
		public MethodCameraSetupDto CreateDto()
		{
			if (ImageCanvas is null)
			{
				throw new InvalidOperationException("Logic error - image canvas must be initialized.");
			}

			var result = new MethodCameraSetupDto();
			result.Fps = CameraControlViewModel.Fps;
			result.Gain = null; // not supported
			result.ShutterMs = _shutterMs;
			result.IsSynchronizationActive = DeviceControlViewModel.IsSynchronizationActive;
			result.IsAutoShutterEnabled = DeviceControlViewModel.IsAutoShutterEnabled;
			result.IsAntiAliasingEnabled = IsAntiAliasingEnabled;
			result.AoIs = _aoIs;

			result.CameraRotation = ImageCanvas.CanvasRotation;
			result.IsCoordinateSystemShown = IsCoordinateSystemVisible;
			return result;
		}

		private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification ntx)
		{
			_loopErrorOccurred = false;
		}

		private void OnPossibleAirspaceProblemNotification(PossibleAirspaceProblemNotification ntx)
		{
			IsCanvasHidden = ntx.AnyModalDialogOpen;
		}


		/// <summary>
		/// Maps each active index to the size of that camera's current AOI; indices [0, 2] give two
		/// sizes, taken from AOIs 0 and 2.
		/// </summary>
		protected IReadOnlyList<Size2I> GetCurrentAoISizeOfActiveCameras()
		{
			return ActiveCameraIndices
				.Select(i => CameraControlViewModel.CurrentCameraAoIs[i].Size)
				.ToList();
		}

		private async Task RefreshShownImagesAsync()
		{
			if (ImageCanvas is null)
			{
				throw new InvalidOperationException("Logic error - image canvas must be initialized.");
			}

			try
			{
				// Guards the index lookups below against more active cameras than AOIs.
				if (ActiveCameraIndices.Count > CameraControlViewModel.CurrentCameraAoIs.Count)
				{
					throw new InvalidOperationException("The count of active cameras is too large.");
				}

				IReadOnlyList<string> allCameraIds = await GetAllRequestedCameraIds();

				// Active indices select ids by position, so the images come back in active-index
				// order.
				string[] activeCameraIds = ActiveCameraIndices
					.Select(i => allCameraIds[i])
					.ToArray();

				var cmd = new GetLastCameraImages(true, activeCameraIds);
				var imgs = await Mediator.Send(cmd);

				if (imgs is null)
				{
					// No images this tick; nothing is drawn and no error is raised.
					return;
				}

				try
				{
					IReadOnlyList<Size2I> aois = GetCurrentAoISizeOfActiveCameras();

					if (aois.Count != imgs.Count)
					{
						// This is caught below, which publishes the error and stops the loop.
						throw new InvalidOperationException($"Cannot display {imgs.Count} images, canvas configured for {aois.Count}.");
					}

					// If any image size differs from its AOI size, such as a frame taken before an
					// AOI change, the whole batch is skipped; the images are still disposed.
					bool anyDifference = imgs.Where((t, i) => aois[i] != t.Image.Size).Any();
					if (anyDifference)
					{
						return;
					}

					ImageCanvas.UpdateImages(imgs.Select(img => img.Image).ToArray());
				}
				finally
				{
					imgs?.Dispose(); // need to dispose EACH camera image!
				}
			}
			catch (Exception ex)
			{
				// The error is shown to the user and logged, and the flag pauses further refreshes
				// until dismissal or reactivation.
				EventNotifier.Publish(new UiUpdateErrorNotification($"{Strings.UpdateImagesFailed} {ex.Message}"));
				Log.Error("Update images failed.", ex);
				_loopErrorOccurred = true;
			}
		}

		/// <summary>
		/// Ticks are ignored while the page is not ready, after a loop error or without a canvas.
		/// </summary>
		private async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs eventArgs)
		{
			if (!IsReady || _loopErrorOccurred || ImageCanvas is null)
			{
				return;
			}

			// The deferral from the event args is held until the refresh finishes; refresh
			// failures after its canvas check are caught inside it.
			using var tick = eventArgs.GetDeferral();
			await RefreshShownImagesAsync();
		}

		protected abstract Task InitializeAsync();

		protected abstract Task UpdateCoordinateSystemAsync();

		public override void Cleanup()
		{
			if (ImageCanvas is null)
			{
				throw new InvalidOperationException("Logic error - image canvas must be initialized.");
			}
			// An empty size list clears the canvas images.
			ImageCanvas.InitializeImages(Array.Empty<Size2I>(), false);
			ImageCanvas.ResetToolbarToDefault();
			_aoIs = null;
			_shutterMs = null;

			IsAntiAliasingAvailable = false;
			// The backing field is written directly, so no anti-aliasing command is sent and no
			// change notification is raised for IsAntiAliasingEnabled.
			_isAntiAliasingEnabled = false;

			IsCoordinateSystemAvailable = false;
			IsCoordinateSystemVisible = false;
		}
	}
}
