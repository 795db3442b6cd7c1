/*
 * Connects the data seeker view model to its collaborators and reacts to measurement and graph
 * notifications. The constructor checks its dependencies and relays the playback service's
 * IsRunning changes as IsPlaybackRunning and CanSeek changes. It also listens weakly to the UI
 * timer's Tick and builds five commands; four are gated by CanSeek, and stop needs playback to be
 * running instead. Measurement notifications keep IsMeasurementRunning current and seek back to
 * the range start once a measurement stops. A selected graph point moves the current index only
 * while neither measurement nor playback runs.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Commands;
using MideNia.Common.Graph.Notifications;
using MideNia.PostProcess.Utilities;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Nito.AsyncEx;
using Nito.Mvvm;
using Prism.Commands;
using Utils.Logger;

namespace MideNia.PostProcess.ViewModels
{
    public partial class DataSeekerViewModel : IDataSeekerViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DataSeekerViewModel));

        /// <summary>
        /// Number of playback speeds generated; it is passed as the count to LogSpacedSpeeds.
        /// </summary>
        private const int MaxPlaybackSpeedCount = 7;

        private readonly IMediator _mediator;
        private readonly IPlaybackService _playbackService;
        private readonly CompositeCommand _dataSeekerChangedCommand;

        /// <summary>
        /// Last seek notification started by OnCurrentIndexChanged; later index changes chain onto
        /// it, so two notifications never run at once.
        /// </summary>
        private NotifyTask _notifyTask;

        private int _currentImageIndex;
        private int _domainImageCount;
        /// <summary>
        /// Domain index of the computation reference; when the range is not settable, it sets the
        /// index offset used by the index mapping.
        /// </summary>
        private int _referenceDomainIndex;
        /// <summary>
        /// Step read at activation; when the range is not settable, consecutive VM indices are this
        /// many domain images apart.
        /// </summary>
        private int _initalComputationStep;

        public DataSeekerViewModel(
            IMediator mediator,
            IUiUpdateTimer uiTimer,
            IPlaybackService playbackService,
            IApplicationCommands applicationCommands)
        {
            if (applicationCommands == null)
            {
                throw new ArgumentNullException(nameof(applicationCommands));
            }

            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _playbackService = playbackService ?? throw new ArgumentNullException(nameof(playbackService));

            // IsPlaybackRunning reads the service directly, so this handler is what raises its
            // change notifications, and with them CanSeek, which the commands observe.
            _playbackService.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(IPlaybackService.IsRunning))
                {
                    OnPropertyChanged(nameof(IsPlaybackRunning));
                    OnPropertyChanged(nameof(CanSeek));
                }
            };
            _dataSeekerChangedCommand = applicationCommands.DataSeekerChangedCommand;

            // A weak handler means the timer holds no strong reference to this view model.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(
                uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);

            StartPlaybackCommand = new DelegateCommand(
                () =>
                {
                    StartPlaybackAsync().WithLogger(Log);
                },
                () => CanSeek)
                .ObservesProperty(() => CanSeek);

            StopPlaybackCommand = new DelegateCommand(
                () =>
                {
                    _playbackService.StopAsync().WithLogger(Log);
                },
                () => IsActivated && !IsMeasurementRunning && IsPlaybackRunning)
                .ObservesProperty(() => IsMeasurementRunning)
                .ObservesProperty(() => IsActivated)
                .ObservesProperty(() => IsPlaybackRunning);

            SetComputationRangeStartCommand = new DelegateCommand(
                () =>
                {
                    // The reference is read from the current index before the start moves, using
                    // the current offset. The start is clamped so it never passes the end, e.g.
                    // current 12 with end 10 gives start 10.
                    _referenceDomainIndex = VmIndexToDomainIndex(CurrentImageIndex);
                    ComputationRangeStartIndex = Math.Min(CurrentImageIndex, ComputationRangeEndIndex);
                    CommitComputationRangeToDomainAsync().WithLogger(Log);
                },
                () => CanSeek)
                .ObservesProperty(() => CanSeek);

            SetComputationRangeEndCommand = new DelegateCommand(
                () =>
                {
                    // Clamped so the end never falls below the start, e.g. current 3 with start 5
                    // gives end 5.
                    ComputationRangeEndIndex = Math.Max(CurrentImageIndex, ComputationRangeStartIndex);
                    CommitComputationRangeToDomainAsync().WithLogger(Log);
                },
                () => CanSeek)
                .ObservesProperty(() => CanSeek);

            ReverseComputationDirectionCommand = new DelegateCommand(
                () =>
                {
                    ReverseComputationDirectionAsync().WithLogger(Log);
                },
                () => CanSeek)
                .ObservesProperty(() => CanSeek);
        }

        private void OnMeasurementNotification(MeasurementNotification ntx)
        {
            OnMeasurementNotificationAsync(ntx).WithLogger(Log);
        }

        private async Task OnMeasurementNotificationAsync(MeasurementNotification ntx)
        {
            IsMeasurementRunning = ntx.IsRunning;

            if (ntx.IsStopped)
            {
                // Resumes on the captured context, so the property changes made by the seek happen
                // there.
                await SeekToReferenceAsync().ConfigureAwait(true);
            }
        }

        private void OnGraphPointSelected(GraphPointSelectedNotification ntx)
        {
            if (IsMeasurementRunning || IsPlaybackRunning)
            {
                return;
            }

            // Checked only after the running guard, so selections made during playback or
            // measurement are dropped silently rather than rejected.
            if (ntx.Index < 0 || ntx.Index > LastImageIndex)
            {
                throw new ArgumentOutOfRangeException(nameof(ntx.Index), "Selected graph point index is out of seeker range.");
            }

            CurrentImageIndex = ntx.Index;
        }
    }
}
