/*
 * Drives a camera panel view that shows dynamic-recorder images for one method. SetCanvas or
 * OnActivateAsync load the method's camera setup through the mediator, set the canvas rotation,
 * keep the AoI sizes in _aoi and show a placeholder text. While the panel is active, each recorder
 * notification either shows the first stored time moment, when recording has stopped, or
 * re-initializes the canvas from _aoi, and then sets or clears the recording text.
 * OnDeactivateAsync unsubscribes and clears the canvas, _aoi, MethodId and CanvasText. MethodId
 * must be set before the canvas is initialized, or the setup load throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privenex.Application.Requests.HighSpeed.Notifications;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Measurement.Resources;
using MideNia.Measurement.Views.HighSpeed;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using MediatR;
using Nito.Mvvm;
using Utils.Logger;

namespace MideNia.Measurement.ViewModels.HighSpeed
{
	public class DynamicCameraPanelViewModel : IDynamicCameraPanelViewModel
	{
		private readonly IMediator _mediator;
		/// <summary>
		/// AoI sizes from the last camera setup load. It is null before that load and after
		/// deactivation, and while it is null recorder notifications skip re-initializing the
		/// canvas.
		/// </summary>
		private Size2I[] _aoi;
		private bool _anyModalDialogOpen;
		private string _methodId;
		private bool _isActivated;
		private string _canvasText;
		private bool _is3D;
		private IRecorderCameraPanelView _imageCanvas;

		public DynamicCameraPanelViewModel(IMediator mediator)
		{
			_mediator = mediator;

			// This subscription is made once here and not removed in this class, so the
			// modal-dialog flag keeps updating while the panel is deactivated.
			EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(ntx => AnyModalDialogOpen = ntx.AnyModalDialogOpen);
		}

		/// <summary>
		/// The canvas is hidden while a modal dialog is open or while any text, placeholder or
		/// recording, is shown. Both setters below raise a change for this property.
		/// </summary>
		public bool IsCanvasHidden => AnyModalDialogOpen || CanvasText != null;
		private bool AnyModalDialogOpen
		{
			get => _anyModalDialogOpen;
			
			set
			{
				if (_anyModalDialogOpen == value)
					return;
				
				_anyModalDialogOpen = value;
				OnPropertyChanged(nameof(IsCanvasHidden));
				OnPropertyChanged();
			}
		}

		private static readonly ILogger Log = LogManager.GetLogger(typeof(DynamicCameraPanelViewModel));

		public string CanvasText
		{
			get => _canvasText;
			private set
			{
				if (string.Equals(_canvasText, value, StringComparison.Ordinal))
					return;

				_canvasText = value;
				OnPropertyChanged(nameof(IsCanvasHidden));
				OnPropertyChanged();
			}
		}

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

		public IRecorderCameraPanelView ImageCanvas
		{
			get => _imageCanvas;
			private set
			{
				if (Equals(_imageCanvas, value))
					return;

				_imageCanvas = value;
				OnPropertyChanged();
			}
		}

		public void SetCanvas(IRecorderCameraPanelView imageCanvas)
		{
			ImageCanvas = imageCanvas;
			
			// The load is not awaited, and its errors, such as MethodId not being set yet, are
			// handed to Log instead of reaching the caller.
			if (ImageCanvas != null)
			{
				NotifyTask.Create(OnImageCanvasInitializedAsync).WithLogger(Log);
			}
		}

		public async Task ShowImages(int timeMomentIndex)
		{
			if (ImageCanvas == null)
				throw new InvalidOperationException("Logic Error - ImageCanvas must be initialized.");

			var images = await _mediator.Send(new GetDynamicImages(timeMomentIndex)).ConfigureAwait(true);
			try
			{
				// The image collection is disposed in finally even if UpdateImages throws.
				ImageCanvas.UpdateImages(images.Select(img => img.Image).ToArray());
			}
			finally
			{
				images?.Dispose();
			}
		}

		public async Task OnActivateAsync()
		{
			// The subscription is in finally so recorder notifications still arrive if the setup
			// load fails.
			try
			{
				if (ImageCanvas != null)
					await OnImageCanvasInitializedAsync().ConfigureAwait(true);
			}
			finally
			{
				EventNotifier.SubscribeUi<DynamicRecorderNotification>(OnRecorderNotification);
			}
		}

		public Task OnDeactivateAsync()
		{
			EventNotifier.Unsubscribe<DynamicRecorderNotification>(OnRecorderNotification);
			
			if (ImageCanvas != null)
			{
				// With _aoi cleared, later notifications leave the canvas alone until the next
				// setup load.
				_aoi = null;
				ImageCanvas.InitializeImages(Array.Empty<Size2I>());
                ImageCanvas.CanvasRotation = ImageCanvasRotationDto.None;
            }

			MethodId = null;
			CanvasText = null;

			return Task.CompletedTask;
		}

		private async Task OnImageCanvasInitializedAsync()
		{
			if (ImageCanvas == null)
				throw new InvalidOperationException("Logic Error - ImageCanvas must be initialized.");
			if (MethodId == null)
				throw new InvalidOperationException("Logic Error - MethodId must be specified.");

			// Is3D is sent with MethodId, so toggling it selects a different camera setup on the
			// next load.
			var cameraSetup = await _mediator.Send(new GetMethodCameraSetup(MethodId, Is3D)).ConfigureAwait(true);

			ImageCanvas.CanvasRotation = cameraSetup.CameraRotation;
			// This text keeps IsCanvasHidden true until a recorder notification sets CanvasText to
			// null.
			CanvasText = Strings.DynamicRecorder_NoImageCaptured;
			_aoi = cameraSetup.AoIs.Select(o => o.Size).ToArray();
			ImageCanvas.InitializeImages(_aoi);
			ImageCanvas.ResetZoom();
		}

		private void OnRecorderNotification(DynamicRecorderNotification ntx)
		{
			// The async handler is not awaited; its errors go to Log.
			OnRecorderNotificationAsync(ntx).WithLogger(Log);
		}

		private async Task OnRecorderNotificationAsync(DynamicRecorderNotification ntx)
		{
			if (ImageCanvas == null)
				throw new InvalidOperationException("Logic Error - ImageCanvas must be initialized.");

			var storedTimeMomentCount = await _mediator.Send(new GetDynamicStoredTimeMomentCount()).ConfigureAwait(true);
			// Example: a notification with IsRunning false and 5 stored moments shows moment 0.
			// While recording runs, or with 0 stored moments, the canvas is only re-initialized
			// with the last AoI sizes.
			if (!ntx.IsRunning && storedTimeMomentCount > 0)
			{
				await ShowImages(0).ConfigureAwait(true);
			}
			else
			{
				if (_aoi != null)
					ImageCanvas.InitializeImages(_aoi);
			}

			// A null text while stopped un-hides the canvas, unless a modal dialog is open.
			CanvasText = ntx.IsRunning ? Common.Resources.Strings.Recording : null;
			ImageCanvas.ResetZoom();
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			var e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
			PropertyChanged?.Invoke(this, e);
		}
	}
}
