/*
 * Keeps a 3D graph panel's textures and tracked probe positions in step with recorded measurement
 * images. While a measurement runs, RefreshMeasuredModels pulls the last computed image and
 * probes. Otherwise the panel follows _currentImageIndex. That index is set on activation, on a
 * stop notification and on data seeker moves, and RefreshCurrentModels applies it.
 * UpdateCurrentImageIndex stores the index before checking suspension, so a refresh that runs
 * later still sees the latest value. Images are requested for the camera indices that
 * StereoCameraAccessor resolves, and each image set is disposed once textures and positions are
 * applied.
 */
using System;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Services;
using Privenex.Infrastructure;
using MideNia.Common.Commands;
using MideNia.Common.Graph3D.ViewModels;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using MediatR;
using Prism.Commands;
using System.Collections.Generic;
using System.Linq;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.ProbeServices;

namespace MideNia.PostProcess.ViewModels
{
    public class Graph3dPanelViewModel : Graph3dPanelViewModelBase, IGraph3dPanelViewModel
    {
        private readonly IRecordedImagesProvider _recordedImagesProvider;
        /// <summary>
        /// Image index shown when no measurement is running. It is written even while suspended, so
        /// a later RefreshCurrentModels uses the most recent seeker position.
        /// </summary>
        private int _currentImageIndex;

        #region Constructors
        public Graph3dPanelViewModel(IDialogService dialogService, IMediator mediator, IUiUpdateTimer uiTimer,
            IExtremeLineLayoutService extremeLineLs, IRodLineLayoutService rodLineLs,
            ICrackProbeLayoutService crackProbeLs, ITorsionLineLayoutService torsionLineLs,
            IRosetteProbeLayoutService rosetteProbeLs,
            IApplicationCommands applicationCommands,
            IRecordedImagesProvider recordedImagesProvider)
            : base(dialogService, mediator, uiTimer,
                extremeLineLs, rodLineLs, crackProbeLs, torsionLineLs, rosetteProbeLs)
        {
            if (applicationCommands is null) throw new ArgumentNullException(nameof(applicationCommands));
            this._recordedImagesProvider = recordedImagesProvider ?? throw new ArgumentNullException(nameof(recordedImagesProvider));

            var dataSeekerChangedCommand = new DelegateCommand<DataSeekerCurrentValue>((o) =>
            {
                // The command delegate is synchronous, so the async update is started without
                // awaiting and WithLogger is attached to handle its outcome.
                OnDataSeekerChangedAsync(o).WithLogger(Log);
            });
            // Registering on the shared DataSeekerChangedCommand makes each seeker change reach
            // this panel.
            applicationCommands.DataSeekerChangedCommand.RegisterCommand(dataSeekerChangedCommand);
        }
        #endregion Constructors

        #region IActivatableViewModel
        public override async Task OnActivateAsync()
        {
            // Checked before base activation, so a missing method throws before any base work
            // runs.
            if (MethodId is null) throw new InvalidOperationException("Method must be open.");
            await base.OnActivateAsync()
                .ConfigureAwait(true);

            // The panel starts at the computation range's reference index rather than at 0.
            var currentIndex = (await Mediator.Send(new GetComputationRange(MethodId))
                .ConfigureAwait(true))
                .ReferenceIndex;
            await UpdateCurrentImageIndex(currentIndex)
                .ConfigureAwait(true);
        }
        #endregion IActivatableViewModel

        #region DataSeeker
        private async Task OnDataSeekerChangedAsync(DataSeekerCurrentValue currentValue)
        {
            // Seeker moves are ignored before activation and during a running measurement, when
            // the last computed image drives the view instead.
            if (!IsActivated || IsMeasurementRunning)
                return;

            // The deferral is held until the update finishes or throws, and the using block
            // releases it in both cases.
            using (currentValue.DeferralSource.GetDeferral())
            {
                await UpdateCurrentImageIndex(currentValue.DomainIndex)
                    .ConfigureAwait(true);
            }
        }
        #endregion DataSeeker

        #region Base class overrides
        protected override async Task OnMeasurementNotificationAsync(MeasurementNotification measurement)
        {
            await base.OnMeasurementNotificationAsync(measurement)
                .ConfigureAwait(true);
            // Base handling always runs; only a stop notification on an activated panel resets the
            // view.
            if (!IsActivated || !measurement.IsStopped)
                return;

            if (MethodId is null) throw new InvalidOperationException("Method must be open.");
            var computationRange = await Mediator.Send(new GetComputationRange(MethodId))
                .ConfigureAwait(true);
            // After a stop, the view returns to the reference index, as it does on activation.
            await UpdateCurrentImageIndex(computationRange.ReferenceIndex)
                .ConfigureAwait(true);
        }

        protected override async Task<IReadOnlyList<Size2I>> GetImageAoISizes()
        {
            if (MethodId is null) throw new InvalidOperationException("Logic error - method must be open.");
            var imagesInfo = await Mediator.Send(new GetRecordedImagesInfo(MethodId))
                .ConfigureAwait(true);
            IReadOnlyList<Size2I> aoiSizes;
            // In 3D, sizes are taken only for the camera indices from StereoCameraAccessor, in
            // that order. For example, indices [0, 2] give the sizes of AoIs 0 and 2. Otherwise
            // every recorded AoI yields one size.
            if (Is3D)
            {
                if (StereoCameraAccessor is null) throw new InvalidOperationException("Logic error - stereo camera accessor must be assigned.");
                var primaryCameraIds = StereoCameraAccessor.GetCameraIds(true);
                var primaryIndices = StereoCameraAccessor.GetCameraIndices(primaryCameraIds);
                aoiSizes = primaryIndices.Select(i => imagesInfo.AoIs[i])
                    .Select(aoi => aoi.Size)
                    .ToList();
            }
            else
            {
                aoiSizes = imagesInfo.AoIs
                    .Select(o => o.Size)
                    .ToList();
            }

            return aoiSizes;
        }
        
        protected override async Task RefreshMeasuredModels()
        {
            // Outside a running measurement this does nothing; RefreshCurrentModels uses the
            // stored index instead.
            if (!IsMeasurementRunning)
                return;
            if (MethodId is null) throw new InvalidOperationException("Method must be open.");
            var lastImageIndex = await Mediator.Send(new GetLastComputedImageIndex(MethodId))
                .ConfigureAwait(true);
            // A negative index means nothing has been computed yet, so the view is left unchanged.
            if (lastImageIndex < 0)
                return;

            var cameraIndices = GetUsedCameraIndices();
            using (var cameraImages = await _recordedImagesProvider.GetRecordedImages(MethodId, lastImageIndex, cameraIndices).ConfigureAwait(true))
            {
                // If the provider returns null, images stays null and is handed to UpdateTextures
                // as is.
                var images = cameraImages?.Select(img => img.Image).ToArray();

                var trackedProbes = await Mediator.Send(new GetLastComputedProbes(MethodId, true))
                    .ConfigureAwait(true);
                // IsMeasurementRunning is rechecked because the measurement may stop during the
                // awaits. In that case the last-computed data is not applied over the stopped
                // view.
                if (trackedProbes is null || !IsMeasurementRunning) 
                    return;

                UpdateTextures(images);
                UpdateTrackedPositions(trackedProbes);
            }
        }

        protected override async Task RefreshCurrentModels()
        {
            if (IsMeasurementRunning)
            {
                await RefreshMeasuredModels()
                    .ConfigureAwait(true);
            }
            else
            {
                await UpdateTrackedPositionsAtIndex(_currentImageIndex)
                    .ConfigureAwait(true);
            }
        }
        #endregion Base class overrides

        #region Private methods
        private async Task UpdateCurrentImageIndex(int index)
        {
            _currentImageIndex = index;

            // While suspended, only the pending flag is set; nothing is fetched or drawn until a
            // refresh runs.
            if (IsSuspended)
            {
                IsRefreshPendingWhileSuspended = true;
                return;
            }
            
            await UpdateTrackedPositionsAtIndex(_currentImageIndex)
                .ConfigureAwait(true);
        }

        private async Task UpdateTrackedPositionsAtIndex(int index)
        {
            if (MethodId is null) throw new InvalidOperationException("Method must be open.");
            var cameraIndices = GetUsedCameraIndices();
            using (var cameraImages = await _recordedImagesProvider.GetRecordedImages(MethodId, index, cameraIndices).ConfigureAwait(true))
            {
                var images = cameraImages?.Select(img => img.Image).ToArray();

                // Probes are fetched for exactly this index, unlike GetLastComputedProbes, which
                // follows the latest computation.
                var trackedProbes = await Mediator.Send(new GetCurrentComputedProbes(MethodId, index))
                    .ConfigureAwait(true);
                // Without probes, textures are not updated either, so textures and positions stay
                // matched.
                if (trackedProbes is null)
                    return;
                UpdateTextures(images);
                UpdateTrackedPositions(trackedProbes);
            }
        }

        private List<int> GetUsedCameraIndices()
        {
            // Without an accessor, an empty index list is passed on to the image provider.
            if (StereoCameraAccessor is null)
                return new List<int>();

            var cameraIds = StereoCameraAccessor.GetCameraIds(true).ToArray();
            return StereoCameraAccessor.GetCameraIndices(cameraIds);
        }
        #endregion Private methods
    }
}
