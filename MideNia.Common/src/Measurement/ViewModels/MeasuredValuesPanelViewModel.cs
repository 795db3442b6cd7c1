/*
 * Base class for panels that show one method's list of measured output values, refreshed through
 * the mediator while a measurement runs. Derived classes fill OutputValues through
 * SetReferenceOutputValuesAsync and their activation hooks. On each tick of a shared UI timer,
 * this class fetches the latest computed values and writes them into the list by index, so the
 * list's order and count must match what the domain returns. OnActivateAsync loads the admin state
 * and display precision, fills the reference values, subscribes to measurement, coordinate-system,
 * measured-value and reference-probe notifications, and reads the current run status;
 * OnDeactivateAsync removes those subscriptions and clears the list. A failed tick sets
 * LoopErrorOccurred, which halts polling until a Started measurement notification arrives while
 * the panel is activated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Accounts.Queries;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MediatR;
using PropertyChanged;
using Utils.Logger;

namespace MideNia.Common.Measurement.ViewModels
{
    [AddINotifyPropertyChangedInterface]
    public abstract class MeasuredValuesPanelViewModel<T> : IMethodSpecificViewModel where T : MeasuredValueViewModelBase
    {
        /// <summary>
        /// If the timer is longer than this number, it will start showing timestamp in a different format <br/>
        /// [m s] or [h m s] instead of [5.10 s]
        /// </summary>
        private const double ComplexTimestampFormatThresholdSeconds = 100;

        private static readonly ILogger Log = LogManager.GetLogger(typeof(MeasuredValuesPanelViewModel<T>));

        /// <summary>
        /// Set when a timer tick fails; while it is true, UiTimerOnTick returns without querying.
        /// </summary>
        private bool m_LoopErrorOccurred;
        private bool m_IsMeasurementRunning;
        private bool m_IsAdminLoggedIn;
        private string? m_MethodId;
        private bool m_Is3D;
        private bool m_IsActivated;
        private double m_TimeStampSeconds;
        /// <summary>
        /// Number of decimals used for short timestamps, taken from the global tracking settings on
        /// activation.
        /// </summary>
        private int m_DecimalPlaces;

        protected abstract Task OnActivate();
        protected abstract Task OnDeactivate();

        protected abstract Task OnMeasurementNotification(MeasurementNotification ntx);
        protected abstract Task SetReferenceOutputValuesAsync();
        protected abstract Task OnMeasuredValuesUpdatedAsync();

        protected MeasuredValuesPanelViewModel(IMediator mediator, IUiUpdateTimer uiTimer)
        {
            if (uiTimer == null) throw new ArgumentNullException(nameof(uiTimer));

            Mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            OutputValues = new ObservableCollection<T>();

            // A weak event subscription keeps the timer from holding this view model alive; it is
            // never removed in OnDeactivateAsync, so an inactive panel stays idle only because
            // IsActivated is checked on each tick.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, nameof(uiTimer.Tick),
                UiTimerOnTick);
        }

        protected bool LoopErrorOccurred
        {
            get => m_LoopErrorOccurred;
            set
            {
                if (m_LoopErrorOccurred == value) return;
                m_LoopErrorOccurred = value;
            }
        }

        protected bool IsMeasurementRunning
        {
            get => m_IsMeasurementRunning;
            private set
            {
                if (m_IsMeasurementRunning == value) return;
                m_IsMeasurementRunning = value;
            }
        }

        protected bool IsAdminLoggedIn
        {
            get => m_IsAdminLoggedIn;
            private set
            {
                if (m_IsAdminLoggedIn == value) return;
                m_IsAdminLoggedIn = value;
            }
        }

        protected IMediator Mediator { get; }

        /// <summary>
        /// Written by index from both GetLastComputedValues and GetReferenceValues, so its count
        /// and order must match theirs.
        /// </summary>
        public ObservableCollection<T> OutputValues { get; }

        public string? MethodId
        {
            get => m_MethodId;
            set
            {
                if (string.Equals(m_MethodId, value, StringComparison.Ordinal)) return;
                m_MethodId = value;
            }
        }

        public bool Is3D
        {
            get => m_Is3D;
            set
            {
                if (m_Is3D == value) return;
                m_Is3D = value;
            }
        }

        public bool IsActivated
        {
            get => m_IsActivated;
            set
            {
                if (m_IsActivated == value) return;
                m_IsActivated = value;
            }
        }

        protected double TimeStampSeconds
        {
            get => m_TimeStampSeconds;
            set
            {
                if (m_TimeStampSeconds == value) return;
                m_TimeStampSeconds = value;
            }
        }

        private int DecimalPlaces
        {
            get => m_DecimalPlaces;
            set
            {
                if (m_DecimalPlaces == value) return;
                m_DecimalPlaces = value;
            }
        }

        public string TimeStampSecondsString
        {
            get
            {
                // Worked example: 3725 s gives h = 1, m = 125 / 60 = 2, s = 5, shown as "1h 2m
                // 5s"; 125 s gives "2m 5s"; 99.5 s with two decimal places gives "99.50 s".
                var h = (int)TimeStampSeconds / 3600;
                var m = (int)TimeStampSeconds % 3600 / 60;
                var s = (int)TimeStampSeconds % 60;

                // The threshold is compared with the unrounded value, while h, m and s are cut
                // down to whole seconds, so fractions are shown only below 100 s.
                if (TimeStampSeconds < ComplexTimestampFormatThresholdSeconds)
                {
                    return $"{TimeStampSeconds.ToString("F" + DecimalPlaces)} s";
                }

                if (h <= 0)
                {
                    return $"{m}m {s}s";
                }

                return $"{h}h {m}m {s}s";
            }
        }

        public async Task OnActivateAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Because of the finally block, the subscriptions and the status read still happen
            // even if a query or a derived hook throws; the exception then propagates to the
            // caller.
            try
            {
                var isAdmin = await Mediator.Send(new IsAdminLoggedIn()).ConfigureAwait(true);
                IsAdminLoggedIn = isAdmin;

                var globalTrackingSettings =
                    await Mediator.Send(new GetGlobalTrackingSettings()).ConfigureAwait(true);
                DecimalPlaces = globalTrackingSettings.DisplayDecimalPlaces;

                await SetReferenceOutputValuesAsync().ConfigureAwait(true);
                await OnActivate().ConfigureAwait(true);
            }
            finally
            {
                // Cleared on every activation, so polling resumes even if the last tick before
                // deactivation failed.
                LoopErrorOccurred = false;
                EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurementNotificationWithLogger);
                // Measurement notifications are subscribed before this status query, so run-state
                // changes after this point still reach the panel.
                var status = await Mediator.Send(new GetMeasurementStatus(MethodId)).ConfigureAwait(true);
                IsMeasurementRunning = status.IsRunning;

                foreach (var output in OutputValues)
                {
                    // Only outputs already in the list get the stopped flag; any added later
                    // depend on the next measurement notification.
                    output.IsMeasurementStopped = status.IsStopped;
                }

                EventNotifier.SubscribeUi<CoordinateSystemChangedNotification>(OnCoordinateSystemChangedNotificationWithLogger);
                EventNotifier.SubscribeUi<MeasuredValuesUpdatedNotification>(OnMeasuredValuesUpdatedWithLogger);
                EventNotifier.SubscribeUi<ReferenceProbesChangedNotification>(OnReferenceProbesChangedWithLogger);
            }
        }


        public async Task OnDeactivateAsync()
        {
            // The subscriptions are removed first, so no new notifications are handled while the
            // derived hook runs and the list is cleared.
            EventNotifier.Unsubscribe<ReferenceProbesChangedNotification>(OnReferenceProbesChangedWithLogger);
            EventNotifier.Unsubscribe<MeasuredValuesUpdatedNotification>(OnMeasuredValuesUpdatedWithLogger);
            EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotificationWithLogger);
            EventNotifier.Unsubscribe<CoordinateSystemChangedNotification>(OnCoordinateSystemChangedNotificationWithLogger);

            await OnDeactivate().ConfigureAwait(true);
            OutputValues.Clear();
        }


        /// <summary>
        /// This is async void because it is an event handler; the deferral from the event args is
        /// held across the awaited query and released when the using block ends.
        /// </summary>
        protected virtual async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs e)
        {
            if (!IsActivated || LoopErrorOccurred || !IsMeasurementRunning) return;

            using (e.GetDeferral())
            {
                try
                {
                    var computedValuesDto = await Mediator.Send(new GetLastComputedValues(MethodId, true))
                        .ConfigureAwait(true);

                    // Running is checked again because the measurement may have stopped while the
                    // query was awaited.
                    if (computedValuesDto == null || !IsMeasurementRunning) return;

                    // A count mismatch is thrown into the catch below, which sets
                    // LoopErrorOccurred and halts polling.
                    if (computedValuesDto.Values.Count != OutputValues.Count)
                    {
                        throw new InvalidOperationException(
                            $"Computed data count {computedValuesDto.Values.Count} and prepared output values count {OutputValues.Count} must be equal.");
                    }


                    TimeStampSeconds = computedValuesDto.TimeStampSeconds;


                    for (var i = 0; i < computedValuesDto.Values.Count; i++)
                    {
                        // A null entry leaves that output's previous value in place.
                        if (computedValuesDto.Values[i] != null) OutputValues[i].UpdateValue(computedValuesDto.Values[i]!.Value);
                    }
                }
                catch (Exception ex)
                {
                    // The error is published as a notification and logged once; later ticks return
                    // early until the loop is reset.
                    EventNotifier.Publish(new UiUpdateErrorNotification(Strings.FailedToUpdateOutputValues + " " + ex.Message));
                    Log.DialogTaskException(ex, null, "Failed to update output values.");
                    LoopErrorOccurred = true;
                }
            }
        }

        private void OnReferenceProbesChangedWithLogger(ReferenceProbesChangedNotification ntx)
        {
            // The notification's probe list is passed through as the filter, while
            // coordinate-system changes below pass no filter.
            UpdateReferenceValues(ntx.MethodId, ntx.ProbeIds).WithLogger(Log);
        }

        private void OnMeasuredValuesUpdatedWithLogger(MeasuredValuesUpdatedNotification ntx)
        {
            OnMeasuredValuesUpdatedNotificationAsync(ntx).WithLogger(Log);
        }

        private void OnMeasurementNotificationWithLogger(MeasurementNotification ntx)
        {
            OnMeasurementNotificationAsync(ntx).WithLogger(Log);
        }

        private void OnCoordinateSystemChangedNotificationWithLogger(CoordinateSystemChangedNotification ntx)
        {
            UpdateReferenceValues(ntx.MethodId).WithLogger(Log);
        }

        private async Task OnMeasuredValuesUpdatedNotificationAsync(MeasuredValuesUpdatedNotification ntx)
        {
            if (ntx == null) throw new ArgumentNullException(nameof(ntx));

            if (ntx.MethodId != MethodId)
            {
                Log.Warn(
                    $"Outputs for method {ntx.MethodId} changed, but currently loaded method is {MethodId}. Cannot update.");
                return;
            }

            // The list is rebuilt from scratch because the set of outputs for this method has
            // changed.
            OutputValues.Clear();
            await SetReferenceOutputValuesAsync().ConfigureAwait(true);
            await OnMeasuredValuesUpdatedAsync().ConfigureAwait(true);
        }

        private async Task OnMeasurementNotificationAsync(MeasurementNotification measurement)
        {
            // The running flag set here is what the tick handler uses to decide whether to poll.
            IsMeasurementRunning = measurement.IsRunning;
            foreach (var output in OutputValues)
            {
                output.IsMeasurementStopped = measurement.IsStopped;
            }

            await OnMeasurementNotification(measurement).ConfigureAwait(true);

            // Only a Started notification received while activated clears the loop error; any
            // other status leaves polling halted.
            if (IsActivated && measurement.Status == MeasurementStatusType.Started)
            {
                LoopErrorOccurred = false;
            }
        }

        protected async Task UpdateReferenceValues(string methodId, IReadOnlyList<string>? filteredProbeIds = null)
        {
            if (methodId != MethodId)
            {
                Log.Warn(
                    $"Reference probe(s) in {methodId} changed, but currently loaded method is {MethodId}. Cannot update.");
                return;
            }

            var computedValueDto =
                await Mediator.Send(new GetReferenceValues(MethodId, filteredProbeIds)).ConfigureAwait(true);

            // Unlike a timer tick, a mismatch here only logs a warning and leaves the loop
            // running.
            if (computedValueDto.Values.Count != OutputValues.Count)
            {
                Log.Warn(
                    $"The number of value in the domain {computedValueDto.Values.Count} is not the same in the UI {OutputValues.Count}. Cannot update.");
                return;
            }

            TimeStampSeconds = computedValueDto.TimeStampSeconds;

            for (var i = 0; i < OutputValues.Count; i++)
            {
                var bindingGoal = OutputValues[i];
                var computedValue = computedValueDto.Values[i];

                // Reference values are applied only to outputs not marked as available input, and
                // null entries are skipped.
                if (!bindingGoal.IsAvailableInput && computedValue != null)
                {
                    bindingGoal.UpdateValue(computedValue.Value);
                }
            }
        }
    }
}
