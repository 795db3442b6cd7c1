/*
 * A panel that builds one value view model per computed-value description of the open method, then
 * fills those items with values for one image index. On activation it shows the values at the
 * reference index of the computation range. Later it refreshes for the index most recently set by
 * the data seeker, either when the seeker moves or when measured values are updated. Values are
 * matched to items purely by position, so the order used at setup must match the order of every
 * later query result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Commands;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Options;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Utils.Logger;

#pragma warning disable CA1506

namespace MideNia.PostProcess.ViewModels;

public class MeasuredValuesPanelViewModel : MeasuredValuesPanelViewModel<MeasuredValueViewModel>, IMeasuredValuesPanelViewModel
{
    readonly ILogger _log = LogManager.GetLogger(typeof(MeasuredValuesPanelViewModel));
    /// <summary>
    /// Holds the last seeker index taken while the panel was active, and is reset to 0 on
    /// deactivation. OnActivate shows the reference index without storing it here.
    /// </summary>
    int _currentIndex;

    public MeasuredValuesPanelViewModel(IMediator mediator, IUiUpdateTimer uiTimer,
        IApplicationCommands applicationCommands) : base(mediator, uiTimer)
    {
        if (applicationCommands == null) throw new ArgumentNullException(nameof(applicationCommands));

        // DelegateCommand runs synchronously, so the async handler is started without being
        // awaited and its task is passed to WithLogger with this class's logger.
        var dataSeekerCmd = new DelegateCommand<DataSeekerCurrentValue>(i =>
        {
            OnDataSeekerChangedAsync(i).WithLogger(_log);
        });
        applicationCommands.DataSeekerChangedCommand.RegisterCommand(dataSeekerCmd);
    }

    protected override async Task OnActivate()
    {
        if (MethodId == null) throw new InvalidOperationException("Method must be open.");

        // The reference index is shown on activation, so the panel displays meaningful values
        // before the seeker has moved.
        var range = await Mediator.Send(new GetComputationRange(MethodId)).ConfigureAwait(true);
        await UpdateValuesForIndex(range.ReferenceIndex).ConfigureAwait(true);
    }

    protected override Task OnDeactivate()
    {
        _currentIndex = 0;
        return Task.CompletedTask;
    }

    protected override Task OnMeasurementNotification(MeasurementNotification ntx)
    {
        // Notifications are ignored here. Refreshes come only from activation, seeker changes and
        // measured-values updates.
        return Task.CompletedTask;
    }

    protected override async Task SetReferenceOutputValuesAsync()
    {
        if (MethodId == null) throw new InvalidOperationException("Method must be open.");
        // Items are appended, so a second call would duplicate every entry. Requiring an empty
        // list prevents that.
        if (OutputValues.Count != 0) throw new InvalidOperationException("Measured values are already initialized.");

        var descriptions = await Mediator.Send(new GetComputedValuesDescription(MethodId))
            .ConfigureAwait(true);
        // If there are no descriptions, the list stays empty.
        if (descriptions == null) return;
        var globalTrackingSettings = await Mediator.Send(new GetGlobalTrackingSettings()).ConfigureAwait(true);
        // Colours are given by position, so the third description gets GetGraphSeriesColor(2).
        int colorIndex = 0;
        foreach (var item in descriptions)
        {
            var computedQuantityItem = item.ValueType.ToComputedQuantityItem(item.UnitName);
            var probeComputedItem =
                new ProbeComputedQuantityItem(item.ProbeId, computedQuantityItem)
                {AveragingSec = decimal.Zero, CustomDescription = item.CustomDescription};
            var color = Common.Resources.Colors.GetGraphSeriesColor(colorIndex++);
            var vm = new MeasuredValueViewModel(MethodId, Mediator, probeComputedItem, item.Origin, item.IsAvailable,
                color, globalTrackingSettings.DisplayDecimalPlaces);
            OutputValues.Add(vm);
        }
    }

    protected override async Task OnMeasuredValuesUpdatedAsync()
    {
        await UpdateValuesForIndex(_currentIndex).ConfigureAwait(true);
    }

    async Task OnDataSeekerChangedAsync(DataSeekerCurrentValue value)
    {
        // While the panel is inactive, seeker moves are ignored and _currentIndex keeps its old
        // value.
        if (IsActivated)
        {
            _currentIndex = value.DomainIndex;
            // The deferral is held for the whole update and released by the using block even if
            // the update throws.
            using (value.DeferralSource.GetDeferral())
            {
                await UpdateValuesForIndex(_currentIndex).ConfigureAwait(true);
            }
        }
    }

    async Task UpdateValuesForIndex(int currentImageIndex)
    {
        ComputedValuesDto? valuesDto =
            await Mediator.Send(new GetCurrentComputedValues(MethodId,
                    currentImageIndex))
                .ConfigureAwait(true);
        if (valuesDto != null)
        {
            // Value i belongs to OutputValues[i], so a count mismatch means the setup no longer
            // fits the data, and it throws instead of mislabelling values.
            if (valuesDto.Values.Count != OutputValues.Count)
            {
                throw new InvalidOperationException(
                    $"Computed data count {valuesDto.Values.Count} and prepared output values count {OutputValues.Count} must be equal.");
            }

            for (var i = 0; i < valuesDto.Values.Count; i++)
            {
                // A null value is skipped, so that item keeps its previous value.
                if (valuesDto.Values[i] is { } value) OutputValues[i].UpdateValue(value);
            }
        }
        else
        {
            //If one of output domains isn't available, we need to find all input values
            ComputedValuesDto inputValuesDto =
                await Mediator.Send(new GetCurrentComputedInputValues(MethodId,
                        currentImageIndex))
                    .ConfigureAwait(true);
            // TakeWhile counts only the leading run of Input-origin items: for origins [Input,
            // Input, Probe, Input] it gives 2. The values are written from index 0, which assumes
            // the input items come first.
            if (inputValuesDto.Values.Count !=
                OutputValues.TakeWhile(item => item.ValueOrigin == ComputedValueOriginDto.Input)
                    .Count())
            {
                throw new InvalidOperationException(
                    $"The number of input values in the domain {inputValuesDto.Values.Count} is not the same in the UI {OutputValues.Count}.");
            }

            for (var i = 0; i < inputValuesDto.Values.Count; i++)
            {
                if (inputValuesDto.Values[i] is { } value) OutputValues[i].UpdateValue(value);
            }

            // After the inputs are filled, the base class refreshes the reference values for the
            // method.
            await UpdateReferenceValues(MethodId).ConfigureAwait(true);
        }
    }
}
