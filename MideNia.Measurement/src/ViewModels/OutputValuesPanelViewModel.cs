/*
 * Shows a method's computed values as a list of output value view models and keeps them current.
 * The list is filled from the method's value descriptions. Each entry gets a series color by
 * position, a default averaging only for configurable value types, and an active threshold flag
 * from the matching output config. Activation refreshes the reference values and then subscribes
 * to device and input start notifications, which re-read value availability, and deactivation
 * removes those subscriptions. While no measurement runs, each new second of the UI timer pulls
 * live input values into the leading input entries; a failure publishes an error, logs it and sets
 * LoopErrorOccurred, which blocks later timer updates while it stays set.
 */
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Options;
using MideNia.Common.Resources;
using MideNia.Measurement.ViewModels.Data;
using MediatR;
using System;
using System.Linq;
using System.Threading.Tasks;
using Utils.Logger;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;

namespace MideNia.Measurement.ViewModels
{
    public class OutputValuesPanelViewModel : MeasuredValuesPanelViewModel<OutputValueViewModel>,
        IOutputValuesPanelViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(OutputValuesPanelViewModel));
        private bool _isReadOnly;

        public OutputValuesPanelViewModel(IMediator mediator, IUiUpdateTimer uiTimer) : base(mediator, uiTimer)
        {
        }

        public bool IsReadOnly
        {
            get => this._isReadOnly;
            set
            {
                if (this._isReadOnly == value)
                    return;
                this._isReadOnly = value;
            }
        }

        protected override async Task OnActivate()
        {
            try
            {
                // The finally block makes the subscriptions even if the refresh throws, so
                // OnDeactivate always has matching handlers to remove.
                await this.UpdateReferenceValues(this.MethodId);
            }
            finally
            {
                EventNotifier.Subscribe<DeviceErrorNotification>(this.OnDeviceNotificationWithLogger);
                EventNotifier.Subscribe<DeviceWarningNotification>(this.OnDeviceNotificationWithLogger);
                EventNotifier.Subscribe<ActiveInputDevicesStarted>(this.OnActiveInputDevicesStartedWithLogger);
            }
        }

        protected override Task OnDeactivate()
        {
            EventNotifier.Unsubscribe<DeviceErrorNotification>(this.OnDeviceNotificationWithLogger);
            EventNotifier.Unsubscribe<DeviceWarningNotification>(this.OnDeviceNotificationWithLogger);
            EventNotifier.Unsubscribe<ActiveInputDevicesStarted>(this.OnActiveInputDevicesStartedWithLogger);
            return Task.CompletedTask;
        }

        protected override async Task SetReferenceOutputValuesAsync()
        {
            // The list must already be empty; a non-empty list throws rather than gaining
            // duplicate entries.
            if (this.OutputValues.Count != 0)
                throw new InvalidOperationException(
                    $"Output collection must be empty, but has {this.OutputValues.Count} item(s).");
            if (this.MethodId == null)
                throw new InvalidOperationException("Method must be open.");

            int colorIndex;
            var descriptionsDto = await this.Mediator.Send(new GetComputedValuesDescription(this.MethodId));

            // A null description result leaves the list empty and skips the config and settings
            // queries.
            if (descriptionsDto == null)
                return;
            var outputConfigs = await this.Mediator.Send(new GetOutputValuesConfigs(this.MethodId));
            GlobalTrackingSettingsDto trackingSettings =
                await this.Mediator.Send(new GetGlobalTrackingSettings());

            colorIndex = 0;

            foreach (var dto in descriptionsDto)
            {
                // colorIndex rises once per description, so the first value gets series color 0,
                // the second color 1, and so on.
                var color = Colors.GetGraphSeriesColor(colorIndex++);
                // A config matches only on both probe id and value type; with no match the
                // threshold is treated as inactive.
                var config = outputConfigs.Values.FirstOrDefault(item =>
                    item.ProbeId == dto.ProbeId && item.ComputedValueType == dto.ValueType);
                var thresholdActive = config != null && config.ThresholdCondition != ThresholdConditionTypeDto.None;

                // Non-configurable value types get averaging 0 instead of the global default.
                var output = new OutputValueViewModel(this.MethodId, this.Mediator, dto,
                    dto.ValueType.IsConfigurableValueType()
                        ? (decimal)trackingSettings.DefaultAveragingSeconds
                        : 0, color, trackingSettings.DisplayDecimalPlaces,
                    this.IsAdminLoggedIn, IsReadOnly, thresholdActive);
                this.OutputValues.Add(output);
            }
        }

        protected override async Task OnMeasuredValuesUpdatedAsync()
        {
            await this.UpdateReferenceValues(this.MethodId);
        }

        protected override async Task OnMeasurementNotification(MeasurementNotification ntx)
        {
            if (ntx.Status == MeasurementStatusType.Stopped)
                await this.UpdateReferenceValues(this.MethodId);
        }

        protected override  async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs e)
        {
            base.UiTimerOnTick(sender, e);

            // Updates only on a tick that starts a new second, while activated, with no earlier
            // loop error and no measurement running.
            if (!this.IsActivated || this.LoopErrorOccurred || this.IsMeasurementRunning ||
                !e.IsNewSecond)
                return;

            // Holds the deferral from the tick args for the whole awaited update; the using block
            // disposes it on early return or exception too.
            using (e.GetDeferral())
            {
                try
                {
                    var inputValues = await this.Mediator.Send(new GetLiveInputValues(this.MethodId));
                    if (inputValues == null)
                        return;
                    
                    // Live values are written by index, so their count must equal the leading run
                    // of Input-origin outputs; for example, 3 live values need the first 3 outputs
                    // to be inputs and the fourth, if any, not.
                    if (inputValues.Values.Count !=
                        this.OutputValues.TakeWhile(item => item.ValueOrigin == ComputedValueOriginDto.Input)
                            .Count())
                        throw new InvalidOperationException(
                            $"The number of input values in the domain {inputValues.Values.Count} is not the same in the UI {this.OutputValues.Count}.");

                    this.TimeStampSeconds = inputValues.TimeStampSeconds;

                    for (var j = 0; j < inputValues.Values.Count; ++j)
                    {
                        // Entries without a value leave the corresponding output unchanged.
                        if (inputValues.Values[j].HasValue)
                            this.OutputValues[j].UpdateValue(inputValues.Values[j].Value);
                    }
                }
                catch (Exception ex)
                {
                    EventNotifier.Publish(new UiUpdateErrorNotification($"{Strings.FailedToUpdateInputValues} {ex.Message}"));
                    Log.DialogTaskException(ex, null, "Failed to update input values.");
                    this.LoopErrorOccurred = true;
                }
            }
        }

        private void OnActiveInputDevicesStartedWithLogger(ActiveInputDevicesStarted ntx)
        {
            // The returned task is not awaited here and is passed to WithLogger with this class's
            // logger.
            UpdateValueAvailabilityAsync(this.MethodId).WithLogger(Log);
        }
	
	    private void OnDeviceNotificationWithLogger(DeviceNotification ntx)
        {
	        // Only input device notifications trigger a refresh; notifications for other device
	        // types are ignored.
	        if (ntx.DeviceType == DeviceType.Input)
	        {
		        UpdateValueAvailabilityAsync(this.MethodId).WithLogger(Log);
	        }
        }

        private async Task UpdateValueAvailabilityAsync(string methodId)
        {
            var descriptions = await this.Mediator.Send(new GetComputedValuesDescription(methodId));
            if (descriptions == null)
                return;
            // Availability is applied by index, so descriptions must match the outputs one to one;
            // a count mismatch throws.
            if (this.OutputValues.Count != descriptions.Count)
                throw new InvalidOperationException("OutputValues.Count != description.Count");
            for (int x = 0; x < OutputValues.Count; x++)
            {
                OutputValues[x].UpdateAvailability(descriptions[x].IsAvailable);
            }
        }
    }
}
