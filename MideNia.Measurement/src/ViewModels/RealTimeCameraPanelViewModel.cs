/*
 * Drives the live camera panel of a measurement method. On each UI timer tick it fetches the
 * latest camera images, then refreshes the probes during a measurement or only redraws the canvas
 * otherwise, and appends a video frame while export runs. Video recording follows the measurement:
 * it starts on activation or on a Started notification, and stops on deactivation or a stop
 * notification, each time resetting the flag, stopping the canvas and publishing a notification.
 * In 3D the stereo camera accessor picks which cameras supply AoI sizes and images. A failed tick
 * suspends all later ticks until the panel is activated again or a measurement stops.
 */
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Canvas.ViewModels;
using Privenex.WpfUtils.Resources.Shared;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using Nito.AsyncEx;
using Prism.Events;
using Sentinel.Licensing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.ProbeServices;
using Utils.Logger;

namespace MideNia.Measurement.ViewModels
{
    /// <summary>
    /// Represents implementation of the <see cref="IRealTimeCameraPanelViewModel"/> interface.
    /// </summary>
    public class RealTimeCameraPanelViewModel : CameraPanelViewModelBase, IRealTimeCameraPanelViewModel
    {
        private readonly IMediator _mediator;
        /// <summary>
        /// Set by a failed timer tick so that later ticks return early; cleared only in OnActivate
        /// and on a measurement stop, so one error is reported per failure instead of one per tick.
        /// </summary>
        private bool _loopErrorOccurred;
        private bool _isReadOnly;

        /// <summary>
        /// Gets or sets a value indicating whether the plugin is in measurement mode (further changes are blocked
        /// and probes are only updated from the measurement results).
        /// </summary>
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value)
                {
                    return;
                }

                _isReadOnly = value;
                // UpdateProbePositionsOnly returns IsReadOnly, so its change is raised too;
                // otherwise its readers would keep the old value.
                OnPropertyChanged(nameof(UpdateProbePositionsOnly));
                OnPropertyChanged(nameof(IsReadOnly));
                // Read-only mode blocks adding and deleting probes; leaving it enables them again.
                ProbesCanvas.IsProbeAdditionOrDeletionSupported = !value;
            }
        }

        private bool _isVideoExportRunning;

        /// <summary>
        /// Gets a value indicating whether video export is currently running.
        /// </summary>
        public bool IsVideoExportRunning
        {
            get => _isVideoExportRunning;
            private set
            {
                if (_isVideoExportRunning == value)
                {
                    return;
                }

                _isVideoExportRunning = value;
                OnPropertyChanged(nameof(IsVideoExportRunning));
            }
        }

        /// <inheritdoc/>
        protected override bool UpdateProbePositionsOnly => IsReadOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="RealTimeCameraPanelViewModel"/> class.
        /// </summary>
        public RealTimeCameraPanelViewModel(IMediator mediator,
            IUiUpdateTimer uiTimer,
            ILicenseManager licenseManager,
            IProbeInfoProvider probeInfoProvider,
            IDialogService dialogService,
            IBendLineLayoutService bendLineLs,
            ITransLineLayoutService transLineLs,
            ICrackProbeLayoutService crackProbeLs,
            IExtremeLineLayoutService extremeLineLs,
            IRodLineLayoutService rodLineLs,
            ITorsionLineLayoutService torsionLineLs,
            IDicAreaLayoutService dicAreaLs,
            IRosetteProbeLayoutService rosetteProbeLs,
            IReferenceProbeDtoFactory referenceProbeFactory,
            IProbeIdGeneratorService probeIdGeneratorService)
            : base(mediator, licenseManager, probeInfoProvider, dialogService, bendLineLs, transLineLs, crackProbeLs,
                extremeLineLs, rodLineLs, torsionLineLs, dicAreaLs, rosetteProbeLs, referenceProbeFactory, probeIdGeneratorService)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            // The weak handler lets the timer fire Tick without keeping this view model alive.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, "Tick", UiTimerOnTick);
        }

        /// <inheritdoc/>
        protected override async Task<IReadOnlyList<Size2I>> GetImageAoISizes()
        {
            if (Is3D)
            {
                if (StereoCameraAccessor == null)
                {
                    throw new InvalidOperationException("Logic error - stereo camera accessor must be assigned.");
                }

                // The same camera selection is used in RefreshShownImagesAsync when requesting
                // images.
                var cameraIds = StereoCameraAccessor.GetCameraIds(!ProbesCanvas.AreSecondaryCamerasShown);
                var cameraIndices = StereoCameraAccessor.GetCameraIndices(cameraIds);

                // Ids are mapped to accessor indices, giving one AoI size per selected camera in
                // that order.
                return cameraIndices.Select(i => StereoCameraAccessor.GetImageAoI(i)).Select(aoi => aoi.Size).ToList();
            }
            else
            {
                // In 2D the AoIs of the cameras come from a mediator query instead of the stereo
                // accessor.
                var cameraAoIs = await _mediator.Send(new GetCameraAoIs()).ConfigureAwait(true);
                return cameraAoIs.Select(aoi => aoi.Size).ToArray();
            }
        }

        /// <inheritdoc/>
        protected override async Task<MethodBasicImageSetupDto?> GetImageSetup()
        {
            return await GetCameraSetup().ConfigureAwait(true);
        }

        /// <inheritdoc/>
        protected override async Task<MethodFileInfoDto> GetBriefMethodInfo(string methodId) =>
            await _mediator.Send(new GetBriefMethodFileInfo(methodId, null, Is3D)).ConfigureAwait(true);

        private async Task<MethodBasicCameraSetupDto> GetCameraSetup()
        {
            return await _mediator.Send(new GetOpenMethodCameraSetup(MethodId)).ConfigureAwait(true);
        }

        /// <inheritdoc/>
        protected override async Task OnActivate()
        {
            // The open method's camera setup supplies the grid visibility, grids and line width
            // applied to the probes canvas below.
            var cameraSetup = await GetCameraSetup().ConfigureAwait(true);
                
            ProbesCanvasViewModel.IsAlignmentGridAvailable = true;
            ProbesCanvasViewModel.IsMultipleProbeSelectionShown = true;
            ProbesCanvasViewModel.IsAlignmentGridVisible = cameraSetup.IsAlignmentGridVisible;
            ProbesCanvasViewModel.AlignmentGrids = cameraSetup.AlignmentGrids;
            ProbesCanvasViewModel.LineWidthMultiplier = cameraSetup.LineWidthMultiplier;
            if (MethodId == null)
            {
                throw new InvalidOperationException("Logic error - method ID must be assigned.");
            }
            await ProbesCanvasViewModel.UpdateAntiAliasingStateFromDomainAsync(MethodId).ConfigureAwait(true);

            // if measurement is running, video recording should be run too
            var measurementStatus =
                await _mediator.Send(new GetMeasurementStatus(MethodId)).ConfigureAwait(true);
            // Whether anything is recorded still depends on the export options read in
            // StartVideoRecording.
            if (measurementStatus.IsRunning)
            {
                await StartVideoRecording().ConfigureAwait(true);
            }

            // Activation clears an earlier tick error so the image loop resumes.
            _loopErrorOccurred = false;
        }
        /// <inheritdoc/>
        protected override Task OnDeactivate()
        {
            // Measurement notifications stop with deactivation, so a running recording is stopped
            // here; OnActivate starts it again while the measurement runs.
            if (IsVideoExportRunning)
            {
                IsVideoExportRunning = false;
                // The canvas may be null here; the flag is still reset and the notification still
                // published.
                ImageCanvas?.StopVideoRecording();

                EventNotifier.Publish(new VideoRecordingChangedNotification(false));
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override async Task OnMeasurementNotificationAsync(MeasurementNotification measurement)
        {
            await base.OnMeasurementNotificationAsync(measurement).ConfigureAwait(true);
            // The base handling always runs; a running recording is stopped on a measurement stop
            // even while inactive, and the other steps below run only while the panel is active.
            if (!IsActivated)
            {
                // While inactive a Started notification is ignored; OnActivate starts recording if
                // the measurement is still running by then.
                if (measurement.IsStopped && IsVideoExportRunning)
                {
                    IsVideoExportRunning = false;
                    ImageCanvas?.StopVideoRecording();

                    EventNotifier.Publish(new VideoRecordingChangedNotification(false));
                }
                return;
            }

            // Every step below needs the canvas once the panel is active.
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            if (measurement.Status == MeasurementStatusType.Started)
            {
                await StartVideoRecording().ConfigureAwait(true);
            }
            else if (measurement.IsStopped)
            {
                // stop video recording if it was started; always update the shown reference probes
                if (IsVideoExportRunning)
                {
                    IsVideoExportRunning = false;
                    ImageCanvas.StopVideoRecording();

                    EventNotifier.Publish(new VideoRecordingChangedNotification(false));
                }

                // Reference probes are refreshed on every stop, whether or not a recording ran,
                // and the cleared error flag lets the tick loop restart.
                await UpdateAllReferenceProbesAsync().ConfigureAwait(true);
                _loopErrorOccurred = false;
            }
        }

        private async Task StartVideoRecording()
        {
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            var videoExportOptions = await _mediator.Send(new GetVideoExportOptions(MethodId)).ConfigureAwait(true);
            // With export inactive nothing else happens: no notification is published and
            // IsVideoExportRunning stays false.
            if (!videoExportOptions.IsExportActive)
            {
                return;
            }

            // A file path is required only once export is active.
            string exportFilePath = videoExportOptions.ExportFilePath ?? throw new InvalidOperationException("Logic error - undefined filepath.");
            if (videoExportOptions.AppendTimestampToFilename)
            {
                var directory = Path.GetDirectoryName(exportFilePath);
                var filename = Path.GetFileNameWithoutExtension(exportFilePath);
                // The extension is dropped here and added back after the timestamp.
                filename = filename + "_" + DateTime.Now.ToCompactString("_") + Path.GetExtension(exportFilePath);
                exportFilePath = Path.Combine(directory, filename);
            }

            // The UI refresh rate is passed to the recorder; frames are added once per timer tick
            // in UiTimerOnTick.
            var settings = await _mediator.Send(new GetGeneralSettings()).ConfigureAwait(true);
            try
            {
                ImageCanvas.StartVideoRecording(
                    exportFilePath,
                    settings.UiRefreshRateHz,
                    videoExportOptions.Encoder.GetValueOrDefault(),
                    videoExportOptions.Codec);

                // The notification and flag are set only if StartVideoRecording returned without
                // throwing, so after a failure no frames are captured.
                EventNotifier.Publish(new VideoRecordingChangedNotification(true));
                IsVideoExportRunning = true;
                Log.Info("Started video export to " + exportFilePath);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to start video export to " + videoExportOptions.ExportFilePath, ex);
                // The failure is shown to the user and not rethrown, so the activation or
                // notification handling that called this continues.
                await DialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Resources.Strings.VideoExportStartFailed + " " + videoExportOptions.ExportFilePath).ConfigureAwait(true);
            }
        }

        private static readonly ILogger Log = LogManager.GetLogger(typeof(RealTimeCameraPanelViewModel));
        
        /// <summary>
        /// Runs on every UI timer tick; it does nothing while inactive, after an earlier failure,
        /// or before the canvas exists.
        /// </summary>
        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs eventArgs)
        {
            if (!IsActivated || _loopErrorOccurred || ImageCanvas == null)
            {
                return;
            }

            // The using declaration holds the deferral until the handler returns, covering all
            // awaited work below.
            using var deferral = eventArgs.GetDeferral();
            // The async lock makes an overlapping refresh wait for the current one instead of
            // interleaving canvas updates.
            using (await ImageRefreshAsyncLock.LockAsync())
            {
                try
                {
                    await RefreshShownImagesAsync().ConfigureAwait(true);
                    // With no measurement running there are no measured probes to move, so only
                    // the canvas is redrawn.
                    if (IsMeasurementRunning)
                    {
                        await RefreshMeasuredProbesAsync().ConfigureAwait(true);
                    }
                    else
                    {
                        ImageCanvas.RefreshCanvas();
                    }

                    if (IsVideoExportRunning)
                    {
                        // The frame is captured after images and probes are updated, so it shows
                        // this tick's state.
                        ImageCanvas.CaptureImageToVideo();
                    }
                }
                catch (Exception ex)
                {
                    EventNotifier.Publish(new UiUpdateErrorNotification(MideNia.Common.Resources.Strings.UpdateImagesFailed + " " + ex.Message));
                    Log.Error("Failed to update images.", ex);
                    // From now on every tick returns early until OnActivate or a measurement stop
                    // clears the flag.
                    _loopErrorOccurred = true;
                }
            }
        }

        /// <inheritdoc/>
        protected override async Task RefreshShownImagesAsync()
        {
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            // In 2D, or without a stereo accessor, an empty camera id array is sent.
            var cameraIds = Is3D && StereoCameraAccessor != null
                ? StereoCameraAccessor.GetCameraIds(!ProbesCanvas.AreSecondaryCamerasShown).ToArray()
                : Array.Empty<string>();
            // The returned image set is disposed when the method ends; a null result leaves the
            // canvas showing the previous images.
            using var images = await _mediator.Send(new GetLastCameraImages(true, cameraIds)).ConfigureAwait(true);
            if (images == null)
            {
                return;
            }
            ImageCanvas.UpdateImages(images.Select(img => img.Image).ToArray());
        }
        /// <inheritdoc/>
        protected override async Task RefreshMeasuredProbesAsync()
        {
            // Checked again here; UiTimerOnTick calls this only while a measurement runs, so on
            // that path the tracked branch is taken.
            if (IsMeasurementRunning)
            {
                await UpdateTrackedProbes().ConfigureAwait(true);
            }
            else
            {
                await UpdateAllReferenceProbesAsync().ConfigureAwait(true);
            }
        }
    }
}
