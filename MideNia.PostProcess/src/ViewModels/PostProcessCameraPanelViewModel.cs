/*
 * Camera panel view model for post-processing recorded measurement images. It shows the recorded
 * image at _currentImageIndex, or the last computed image while a measurement runs, and overlays
 * probes: tracked probes during measurement, computed probes in evaluation mode, and reference
 * probes otherwise. OnActivate loads the computation range, vector options, images and probes,
 * then subscribes to visual-property, vector-option and range notifications; OnDeactivate removes
 * those subscriptions. Data-seeker commands, UI timer ticks and measurement-stopped notifications
 * change or refresh the shown image. Activation, measurement stop and timer ticks run their image
 * and probe refreshes inside ImageRefreshAsyncLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Notifications;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Services;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Commands;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Collections;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using MediatR;
using Nito.AsyncEx;
using Nito.Mvvm.Async;
using Prism.Commands;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.ProbeServices;

namespace MideNia.PostProcess.ViewModels
{
    public class PostProcessCameraPanelViewModel : CameraPanelViewModelBase, IPostProcessCameraPanelViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(PostProcessCameraPanelViewModel));
        
        private readonly IMediator _mediator;
        private readonly IRecordedImagesProvider _recordedImagesProvider;
        /// <summary>
        /// Loaded in OnActivate and replaced by MethodVectorOptionsChanged. It is passed with every
        /// computed-probe update, so changing it alone does not redraw anything.
        /// </summary>
        private MethodVectorOptionsDto _vectorOptions;
        /// <summary>
        /// Set when a timer-tick refresh throws, so later ticks stop refreshing. It is cleared on
        /// activation and when a measurement stops.
        /// </summary>
        private bool _loopErrorOccurred;
        /// <summary>
        /// Image shown outside measurement. It is set to the reference index on activation and on
        /// measurement stop, and to DomainIndex by the data seeker.
        /// </summary>
        private int _currentImageIndex;

        #region Location: Evaluation Mode

        private bool _isInEvaluationMode;

        /// <summary>
        /// When no measurement is running, this selects computed probes rather than reference
        /// probes. The setter raises PropertyChanged only on a real change.
        /// </summary>
        public bool IsInEvaluationMode
        {
            get => _isInEvaluationMode;
            set
            {
                if (_isInEvaluationMode == value) return;
                _isInEvaluationMode = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructor

        public PostProcessCameraPanelViewModel(IMediator mediator, IUiUpdateTimer uiTimer,
            ILicenseManager licenseManager, IProbeInfoProvider probeInfoProvider, IDialogService dialogService, 
            IBendLineLayoutService bendLineLs, ITransLineLayoutService transLineLs, ICrackProbeLayoutService crackProbeLs, 
            IExtremeLineLayoutService extremeLineLs, IRodLineLayoutService rodLineLs, ITorsionLineLayoutService torsionLineLs,
            IDicAreaLayoutService dicAreaLs, IRosetteProbeLayoutService rosetteProbeLs, IApplicationCommands appCommands,
            IReferenceProbeDtoFactory referenceProbeFactory, IRecordedImagesProvider recordedImagesProvider, 
            IProbeIdGeneratorService probeIdGeneratorService) 
            : base(mediator, licenseManager, probeInfoProvider, dialogService, bendLineLs, transLineLs, 
                crackProbeLs, extremeLineLs, rodLineLs, torsionLineLs, dicAreaLs, rosetteProbeLs, referenceProbeFactory,
                probeIdGeneratorService)
        {
            // appCommands is only checked here, not stored, because it is needed just to register
            // the data-seeker command below.
            if (appCommands == null) throw new ArgumentNullException(nameof(appCommands));
            
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _recordedImagesProvider = recordedImagesProvider ?? throw new ArgumentNullException(nameof(recordedImagesProvider));

            // The async handler's task is passed to WithLogger instead of being awaited, since a
            // DelegateCommand action cannot await.
            var dataSeekerCommand = new DelegateCommand<DataSeekerCurrentValue>(i =>
                OnDataSeekerChangedAsync(i).WithLogger(Log));
            appCommands.DataSeekerChangedCommand.RegisterCommand(dataSeekerCommand);
           
            // A weak handler lets the timer hold no strong reference to this view model. The
            // handler stays attached after deactivation, but ticks then return at once.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
        }

        #endregion

        /// <summary>
        /// These explicit interface members forward to the base class members.
        /// </summary>
        IProbesCanvasViewModel IPostProcessCameraPanelViewModel.ProbesCanvas => ProbesCanvas;

        bool IPostProcessCameraPanelViewModel.IsProbeDeletionSupported
        {
            get => IsProbeDeletionSupported;
            set => IsProbeDeletionSupported = value;
        }

        bool IPostProcessCameraPanelViewModel.IsProbeModificationSupported
        {
            get => IsProbeModificationSupported;
            set => IsProbeModificationSupported = value;
        }

        protected override bool UpdateProbePositionsOnly => false;


        /// <summary>
        /// In 3D with a stereo accessor, only the AoIs of the selected cameras are returned, in
        /// index order. For example, indices [0, 2] give the sizes of AoIs 0 and 2. Otherwise every
        /// AoI is returned in recorded order.
        /// </summary>
        protected override async Task<IReadOnlyList<Size2I>> GetImageAoISizes()
        {
            if (MethodId == null) throw new InvalidOperationException("Logic error - method must be open.");
            
            var imagesInfo = await _mediator.Send(new GetRecordedImagesInfo(MethodId)).ConfigureAwait(true);
            IReadOnlyList<Size2I> aoiSizes;

            if (Is3D && StereoCameraAccessor != null)
            {
                // Which cameras are selected depends on whether the canvas currently shows
                // secondary cameras.
                var camIds = StereoCameraAccessor.GetCameraIds(!ProbesCanvas.AreSecondaryCamerasShown).ToList();
                var safeIndices = StereoCameraAccessor.GetCameraIndices(camIds);
                aoiSizes = safeIndices.Select(i => imagesInfo.AoIs[i]).Select(aoi => aoi.Size).ToList();
            }
            else
            {
                aoiSizes = imagesInfo.AoIs.Select(o => o.Size).ToList();
            }

            return aoiSizes;
        }

        protected override async Task<MethodBasicImageSetupDto> GetImageSetup()
        {
            return await _mediator.Send(new GetMethodImageSetup(MethodId)).ConfigureAwait(true);
        }

        /// <summary>
        /// The two queries run in sequence because the current record's name is an input to the
        /// method file info query.
        /// </summary>
        protected override async Task<MethodFileInfoDto> GetBriefMethodInfo(string methodId)
        {
            var recordInfo = await _mediator.Send(new GetCurrentRecordInfo(methodId)).ConfigureAwait(true);
            var methodInfo =
                await _mediator.Send(new GetBriefMethodFileInfo(methodId, recordInfo.Name, Is3D))
                    .ConfigureAwait(true);
            return methodInfo;
        }

        /// <summary>
        /// The range is read first so the reference image is shown on activation. The finally block
        /// subscribes handlers and clears the loop-error flag even when a query or load throws, so
        /// the panel still reacts to later notifications.
        /// </summary>
        protected override async Task OnActivate()
        {
            if (MethodId == null) throw new InvalidOperationException("Method must be open.");

            try
            {
                var range = await _mediator.Send(new GetComputationRange(MethodId)).ConfigureAwait(true);
                _currentImageIndex = range.ReferenceIndex;
                var vectorOptions = await _mediator.Send(new GetMethodVectorOptions(MethodId)).ConfigureAwait(true);
                _vectorOptions = vectorOptions;
                // Coordinate-system unlock is enabled on activation.
                ProbesCanvas.IsCoordinateSystemUnlockAvailable = true;

                var usedCameraIndices = GetUsedCameraIndices();

                // This lock makes the initial load exclusive with timer-tick and measurement-stop
                // refreshes that use the same lock.
                using (await ImageRefreshAsyncLock.LockAsync().ConfigureAwait(true))
                {
                    try
                    {
                        // The image collection is disposed when this try block ends.
                        using var images = await _recordedImagesProvider
                            .GetRecordedImages(MethodId, _currentImageIndex, usedCameraIndices).ConfigureAwait(true);
                        UpdateCanvasImages(images);
                    }
                    catch (InvalidOperationException ex)
                    {
                        ProbesCanvas.ImageLoadStatus = ImageLoadStatus.Corrupt;
                        Log.Error("Image file(s) failed to load.", ex);
                    }

                    await RefreshMeasuredProbesAsync().ConfigureAwait(true);
                }
            }
            finally
            {
                EventNotifier.SubscribeUi<DicAreaVisualPropertiesChanged>(OnDicAreaVisualPropertiesChangedWithLogger);
                EventNotifier.SubscribeUi<BendLineVisualPropertiesChanged>(OnBendLineVisualPropertiesChangedWithLogger);
                EventNotifier.SubscribeUi<NetProbeVisualPropertiesChanged>(OnNetProbeVisualPropertiesChangedWithLogger);
                EventNotifier.SubscribeUi<MethodVectorOptionsChanged>(OnMethodVectorOptionsChangedWithLogger);
                EventNotifier.SubscribeUi<ComputationRangeChanged>(OnComputationRangeChanged);

                _loopErrorOccurred = false;
            }
        }

        /// <summary>
        /// This removes the same five subscriptions that OnActivate adds.
        /// </summary>
        protected override Task OnDeactivate()
        {
            EventNotifier.Unsubscribe<DicAreaVisualPropertiesChanged>(OnDicAreaVisualPropertiesChangedWithLogger);
            EventNotifier.Unsubscribe<BendLineVisualPropertiesChanged>(OnBendLineVisualPropertiesChangedWithLogger);
            EventNotifier.Unsubscribe<NetProbeVisualPropertiesChanged>(OnNetProbeVisualPropertiesChangedWithLogger);
            EventNotifier.Unsubscribe<MethodVectorOptionsChanged>(OnMethodVectorOptionsChangedWithLogger);
            EventNotifier.Unsubscribe<ComputationRangeChanged>(OnComputationRangeChanged);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only a stopped measurement matters here. The panel returns to the reference image,
        /// refreshes images and probes under the lock, and clears the loop-error flag so ticks in
        /// the next measurement refresh again.
        /// </summary>
        protected override async Task OnMeasurementNotificationAsync(MeasurementNotification ntx)
        {
            await base.OnMeasurementNotificationAsync(ntx).ConfigureAwait(true);
            if (!ntx.IsStopped) return;
            if (MethodId == null) throw new InvalidOperationException("Method must be open.");
            var range = await _mediator.Send(new GetComputationRange(MethodId)).ConfigureAwait(true);
            _currentImageIndex = range.ReferenceIndex;

            using (await ImageRefreshAsyncLock.LockAsync().ConfigureAwait(true))
            {
                await RefreshShownImagesAsync().ConfigureAwait(true);
                await RefreshMeasuredProbesAsync().ConfigureAwait(true);
            }

            _loopErrorOccurred = false;
        }

        /// <summary>
        /// Seeker moves are ignored while inactive or while a measurement runs, because timer ticks
        /// then drive the shown image.
        /// </summary>
        private async Task OnDataSeekerChangedAsync(DataSeekerCurrentValue currentValue)
        {
            if (!IsActivated || IsMeasurementRunning) return;
            if (ImageCanvas == null) throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            if (MethodId == null) throw new InvalidOperationException("Method must be open.");

            // The deferral is disposed when the method returns or throws, so the seeker's caller
            // waits for the whole refresh.
            using var deferral = currentValue.DeferralSource.GetDeferral();

            _currentImageIndex = currentValue.DomainIndex;

            await RefreshShownImagesAsync().ConfigureAwait(true);
            if (IsInEvaluationMode)
            {
                // In evaluation mode, computed probes are loaded for the new index, and that call
                // also redraws the canvas.
                await UpdateComputedProbesAsync().ConfigureAwait(true);
            }
            else
            {
                ImageCanvas.RefreshCanvas();
            }

            var getComputedRangeQuery = new GetComputationRange(MethodId);
            var computedRange = await _mediator.Send(getComputedRangeQuery).ConfigureAwait(true);
            // The flag compares against a freshly queried reference index. For example, reference
            // 0 and seeker 5 give true, while seeker 0 gives false.
            AreDeformedImagesShown = computedRange.ReferenceIndex != currentValue.DomainIndex;
        }

        /// <summary>
        /// The method returns without a redraw when images failed to load or when the query returns
        /// null for the current index.
        /// </summary>
        private async Task UpdateComputedProbesAsync()
        {
            if (ImageCanvas == null) throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            if (ProbesCanvas.ImagesFailedToLoad) return;
            var trackedProbesDto = await _mediator.Send(new GetCurrentComputedProbes(MethodId, _currentImageIndex))
                .ConfigureAwait(true);

            if (trackedProbesDto == null) return;
            ProbesCanvas.UpdateTrackedPositions(trackedProbesDto, _vectorOptions);
            ImageCanvas.RefreshCanvas();
        }

        /// <summary>
        /// Null images set the status to Missing and leave the canvas images unchanged. Otherwise
        /// the status is Ok and the canvas gets the images in the provider's order.
        /// </summary>
        private void UpdateCanvasImages(IList<CameraImageB> images)
        {
            if (ImageCanvas == null) throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            ProbesCanvas.ImageLoadStatus = images != null ? ImageLoadStatus.Ok : ImageLoadStatus.Missing;
            if (images == null) return;
            var refImgs = images.Select(img => img.Image).ToArray();
            ImageCanvas.UpdateImages(refImgs);
        }

        /// <summary>
        /// The list is empty in 2D or without a stereo accessor. In 3D it holds the indices of the
        /// cameras selected by secondary-camera visibility.
        /// </summary>
        private List<int> GetUsedCameraIndices()
        {
            var usedCameraIndices = new List<int>();
            if (Is3D && StereoCameraAccessor != null)
            {
                var camIds = StereoCameraAccessor.GetCameraIds(!ProbesCanvas.AreSecondaryCamerasShown).ToArray();
                usedCameraIndices = StereoCameraAccessor.GetCameraIndices(camIds);
            }

            return usedCameraIndices;
        }

        #region Event handling

        /// <summary>
        /// These three handlers act only when the notification asks for a source update. They start
        /// the shared refresh without awaiting it and pass failures to WithLogger with the dialog
        /// service.
        /// </summary>
        private void OnDicAreaVisualPropertiesChangedWithLogger(DicAreaVisualPropertiesChanged ntx)
        {
            if (!ntx.SourceUpdateNeeded) return;
            OnProbeVisualPropertiesChangedAsync().WithLogger(Log, DialogService);
        }

        private void OnBendLineVisualPropertiesChangedWithLogger(BendLineVisualPropertiesChanged ntx)
        {
            if (!ntx.SourceUpdateNeeded) return;
            OnProbeVisualPropertiesChangedAsync().WithLogger(Log, DialogService);
        }

        private void OnNetProbeVisualPropertiesChangedWithLogger(NetProbeVisualPropertiesChanged ntx)
        {
            if (!ntx.SourceUpdateNeeded) return;
            OnProbeVisualPropertiesChangedAsync().WithLogger(Log, DialogService);
        }

        /// <summary>
        /// During a measurement, tracked probes are refreshed. Otherwise only evaluation mode
        /// reloads computed probes for the current index, and in any other mode nothing happens.
        /// </summary>
        private async Task OnProbeVisualPropertiesChangedAsync()
        {
            if (ImageCanvas == null) throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            if (IsMeasurementRunning)
            {
                await UpdateTrackedProbes().ConfigureAwait(true);
                return;
            }
            if (!IsInEvaluationMode) return;
            var trackedProbesDto = await _mediator.Send(new GetCurrentComputedProbes(MethodId, _currentImageIndex))
                .ConfigureAwait(true);

            if (trackedProbesDto == null) return;
            ProbesCanvas.UpdateTrackedPositions(trackedProbesDto, _vectorOptions);
            ImageCanvas.RefreshCanvas();
        }

        private void OnMethodVectorOptionsChangedWithLogger(MethodVectorOptionsChanged ntx)
        {
            // Notifications for other methods are ignored. The new options are stored before the
            // refresh starts, so that refresh uses them.
            if (ntx.MethodId != MethodId) return;
            _vectorOptions = ntx.VectorOptions;

            if (IsMeasurementRunning) UpdateTrackedProbes().WithLogger(Log, DialogService);
            else if (IsInEvaluationMode) UpdateComputedProbesAsync().WithLogger(Log, DialogService);
        }

        /// <summary>
        /// The current image stays the same; only its comparison with the new reference index is
        /// redone.
        /// </summary>
        private void OnComputationRangeChanged(ComputationRangeChanged ntx)
        {
            AreDeformedImagesShown = ntx.Range.ReferenceIndex != _currentImageIndex;
        }

        /// <summary>
        /// This is async void because it is an event handler. Work is skipped when inactive, when
        /// no measurement runs, or after an earlier tick failed.
        /// </summary>
        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs eventArgs)
        {
            if (!IsActivated || !IsMeasurementRunning || _loopErrorOccurred) return;
            // The tick's deferral is held until the locked refresh finishes.
            using var deferral = eventArgs.GetDeferral();
            using (await ImageRefreshAsyncLock.LockAsync().ConfigureAwait(true))
            {
                try
                {
                    await RefreshShownImagesAsync().ConfigureAwait(true);
                    await RefreshMeasuredProbesAsync().ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    // After one failure, the error is published once and the flag stops later
                    // ticks until activation or measurement stop clears it.
                    EventNotifier.Publish(new UiUpdateErrorNotification(Strings.UpdateImagesFailed + " " + ex.Message));
                    Log.Error("Failed to update images.", ex);
                    _loopErrorOccurred = true;
                }
            }
        }

        
        #endregion

        /// <summary>
        /// During a measurement, the last computed image index is shown instead of
        /// _currentImageIndex, and _currentImageIndex is left unchanged.
        /// </summary>
        protected override async Task RefreshShownImagesAsync()
        {
            if (MethodId == null) throw new InvalidOperationException("Method must be open.");

            var imageIndex = _currentImageIndex;
            if (IsMeasurementRunning)
            {
                imageIndex =
                    await _mediator.Send(new GetLastComputedImageIndex(MethodId)).ConfigureAwait(true);
            }

            // A negative index leaves the shown images as they are.
            if (imageIndex < 0) return;
            var usedCameraIndices = GetUsedCameraIndices();

            try
            {
                using var images = await _recordedImagesProvider
                    .GetRecordedImages(MethodId, imageIndex, usedCameraIndices).ConfigureAwait(true);
                UpdateCanvasImages(images);
            }
            catch (InvalidOperationException ex)
            {
                ProbesCanvas.ImageLoadStatus = ImageLoadStatus.Corrupt;
                Log.Error("Image file(s) failed to load.", ex);
            }
        }

        /// <summary>
        /// A running measurement takes precedence over evaluation mode. With neither active, all
        /// reference probes are refreshed.
        /// </summary>
        protected override async Task RefreshMeasuredProbesAsync()
        {
            if (IsMeasurementRunning)
            {
                await UpdateTrackedProbes().ConfigureAwait(true);
            }
            else if (IsInEvaluationMode)
            {
                await UpdateComputedProbesAsync().ConfigureAwait(true);
            }
            else
            {
                await UpdateAllReferenceProbesAsync().ConfigureAwait(true);
            }
        }
    }
}
