/*
 * Shows recorded high-speed camera images on a view-supplied canvas and decides when the canvas
 * should be hidden behind a status text. The canvas is attached through SetCanvas, and activation
 * reads the method's camera setup to apply rotation and AoI sizes. OnImageCanvasInitializedAsync
 * and the recorder and image-source notifications all end in ResetDisplayedImageAsync. That method
 * asks for the recorded image count and either shows time moment 0 or sets a placeholder text.
 * Deactivation unsubscribes and resets the canvas to zero images and no rotation.
 */
using System;
using System.Linq;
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
using MediatR;
using Nito.Mvvm;
using Utils.Logger;

namespace MideNia.Measurement.ViewModels.HighSpeed
{
    /// <inheritdoc cref="IHighSpeedCameraPanelViewModel"/>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class HighSpeedCameraPanelViewModel : IHighSpeedCameraPanelViewModel
    {
        private readonly IMediator _mediator;
        /// <summary>
        /// AoI sizes from the last camera setup, handed to the canvas; set to null again on
        /// deactivation.
        /// </summary>
        private Size2I[] _aoi;

        // bind to this
        public bool IsCanvasHidden => AnyModalDialogOpen || CanvasText != null;

        private bool AnyModalDialogOpen { get; set; }

        public string CanvasText { get; private set; }

        public bool IsActivated { get; set; }
        public string MethodId { get; set; }
        public bool Is3D { get; set; }

        public IRecorderCameraPanelView ImageCanvas { get; private set; }

        public HighSpeedCameraPanelViewModel(IMediator mediator)
        {
            _mediator = mediator;
            // Subscribed once in the constructor, not in OnActivateAsync, so the dialog state is
            // followed whether or not the panel is active.
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(ntx =>
            {
                AnyModalDialogOpen = ntx.AnyModalDialogOpen;
            });
        }

        public void SetCanvas(IRecorderCameraPanelView imageCanvas)
        {
            ImageCanvas = imageCanvas;
            // Runs without being awaited, and any exception, such as MethodId not yet being set,
            // is only passed to the logger.
            if (ImageCanvas != null) NotifyTask.Create(OnImageCanvasInitializedAsync).WithLogger(Log);
        }

        public async Task ShowImages(int timeMomentIndex)
        {
            if (ImageCanvas == null) throw new InvalidOperationException(
                $"Logic Error - {nameof(ImageCanvas)} must be initialized.");

            // The result is disposed when this method returns, after its images have been passed
            // to the canvas.
            using var images = await _mediator.Send(new GetHighSpeedImages(timeMomentIndex)).ConfigureAwait(true);
            ImageCanvas.UpdateImages(images.Select(img => img.Image).ToArray());
        }

        #region IActivatableViewModel members

        public async Task OnActivateAsync()
        {
            try
            {
                if (ImageCanvas != null) await OnImageCanvasInitializedAsync();
            }
            finally
            {
                // Subscribing in finally means the panel still reacts to recorder events even when
                // loading the camera setup has thrown.
                EventNotifier.SubscribeUi<HighSpeedRecorderNotification>(OnRecorderNotification);
                EventNotifier.SubscribeUi<HighSpeedImageSourceChangedNotification>(OnImageSourceChangedNotification);
            }
        }

        public Task OnDeactivateAsync()
        {
            EventNotifier.Unsubscribe<HighSpeedRecorderNotification>(OnRecorderNotification);
            EventNotifier.Unsubscribe<HighSpeedImageSourceChangedNotification>(OnImageSourceChangedNotification);

            if (ImageCanvas != null)
            {
                //Do not call ImageCanvas.Dispose();
                _aoi = null;
                // Clears the canvas to zero image slots so nothing from the previous method stays
                // visible.
                ImageCanvas.InitializeImages(Array.Empty<Size2I>(), false);
                ImageCanvas.CanvasRotation = ImageCanvasRotationDto.None;
            }

            MethodId = null;
            CanvasText = null;

            return Task.CompletedTask;
        }

        #endregion

        #region Private methods

        private async Task OnImageCanvasInitializedAsync()
        {
            if (ImageCanvas == null) throw new InvalidOperationException(
                $"Logic Error - {nameof(ImageCanvas)} must be initialized.");
            // MethodId must be assigned before a canvas is set or the panel is activated.
            if (MethodId == null) throw new InvalidOperationException("Logic Error - MethodId must be specified.");

            // ConfigureAwait(true) keeps the continuation on the UI context, which the canvas
            // calls and the bound properties below need.
            var setup = await _mediator.Send(new GetMethodCameraSetup(MethodId, Is3D)).ConfigureAwait(true);
            ImageCanvas.CanvasRotation = setup.CameraRotation;

            // The placeholder is set first, and ResetDisplayedImageAsync clears it only if images
            // exist.
            CanvasText = Strings.DynamicRecorder_NoImageCaptured;
            _aoi = setup.AoIs.Select(o => o.Size).ToArray();
            ImageCanvas.InitializeImages(_aoi);
            ImageCanvas.ResetZoom();

            await ResetDisplayedImageAsync();
        }

        private void OnRecorderNotification(HighSpeedRecorderNotification ntx)
        {
            OnRecorderNotificationAsync(ntx).WithLogger(Log);
        }

        private async Task OnRecorderNotificationAsync(HighSpeedRecorderNotification ntx)
        {
            if (ImageCanvas == null) throw new InvalidOperationException(
                $"Logic Error - {nameof(ImageCanvas)} must be initialized.");

            // When recording stops the first stored moment is reloaded; while it runs, the
            // Recording text hides the canvas.
            if (!ntx.IsRunning)
            {
                await ResetDisplayedImageAsync();
            }
            else
            {
                CanvasText = Common.Resources.Strings.Recording;
            }

            ImageCanvas.ResetZoom();
        }

        private void OnImageSourceChangedNotification(HighSpeedImageSourceChangedNotification _)
        {
            ResetDisplayedImageAsync().WithLogger(Log);
        }

        private async Task ResetDisplayedImageAsync()
        {
            var allTimeMomentsCount = await _mediator.Send(new GetHighSpeedRecordedImageCount()).ConfigureAwait(true);
            // With a count of 3, the text is cleared and moment 0 is shown; with a count of 0, the
            // no-image text keeps the canvas hidden.
            if (allTimeMomentsCount > 0)
            {
                CanvasText = null;
                await ShowImages(0).ConfigureAwait(true);
            }
            else
            {
                CanvasText = Strings.DynamicRecorder_NoImageCaptured;
            }
        }
        #endregion

        private static readonly ILogger Log = LogManager.GetLogger(typeof(HighSpeedCameraPanelViewModel));
    }
}
