/*
 * Adds or removes one computed value on the identified method while no measurement runs. It builds
 * a new config from the request and edits copies of three lists: the method's computed values, the
 * probe's computed value types and, for a realtime method, its output values. It then writes the
 * copies back through the setters and publishes change notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Common;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Probes.Reference;
using Privenex.Infrastructure;
using MediatR;
using Utility.QueueableRequest;
using Utils.Common.Extensions;

namespace Privenex.Application.Measurement.Commands;

public class UpdateComputedValueSelectionHandler : IQueueableRequestHandler<UpdateComputedValueSelection>, IRequestHandler<UpdateComputedValueSelection>
{
    private readonly IDomainApp _app;

    public UpdateComputedValueSelectionHandler(IDomainApp app)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task Handle(UpdateComputedValueSelection request, CancellationToken cancellationToken)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // A request whose method can't be resolved is ignored without error.
        if (!request.TryGetMethodIdentity(_app, out var method))
        {
            return Task.CompletedTask;
        }

        if (_app.MethodComputer != null)
        {
            throw new InvalidOperationException("Cannot update used input values when measurement is running.");
        }

        var realtimeMethod = method as Domain.Methods.RealtimeMethod;
        // The lists are copied, so the method is changed only through the Set calls further down.
        // A non-realtime method keeps an empty output list, which is never written because
        // SetOutputValues runs only through realtimeMethod?.
        var configs = method.ComputedValues.ToList();
        var outputs = new List<OutputValueConfig>();
        if (realtimeMethod is not null)
        {
            outputs = realtimeMethod.OutputValues.ToList();
        }

        var valueType = request.Value.ComputedValueType.ConvertTo<ComputedValueType>();
        var id = new ProbeValueId(request.Value.ProbeId, valueType);
        var config = new ComputedValueConfig(id)
        {
            AveragingSec = request.Value.AveragingSec,
            TareValue = request.Value.TareValue,
            TareAtStart = request.Value.TareAtStart,
            ThresholdValue = request.Value.ThresholdValue,
            ThresholdCondition = request.Value.ThresholdCondition.ConvertTo<ThresholdConditionType>()
        };

        // Only probe values look up a probe. For other values, or when no probe has the id, probe
        // and computedValueTypes stay null and the probe steps below are skipped.
        var probe = request.Value.IsProbeValue ? method.Probes.FirstOrDefault(o => o.Id == id.ProbeId) : null;
        var computedValueTypes = probe?.ComputedValueTypes.ToList();

        if (request.IsSelected)
        {
            configs.Add(config);
            computedValueTypes?.Add(id.ValueType);
        }
        else
        {
            // Deselecting drops every config and value type that matches the id and, for a
            // realtime method, every output bound to it. The outputs are refiltered from the
            // method itself, not from the copy made above.
            configs = configs.Where(o => o.Id != id).ToList();
            computedValueTypes = computedValueTypes?.Where(o => o != id.ValueType).ToList();
            if (realtimeMethod is not null)
            {
                outputs = realtimeMethod.OutputValues.Where(o => o.ProbeValueId != id).ToList();
            }
        }

        if (probe is not null)
        {
            probe.SetComputedValueTypes(computedValueTypes);
        }

        method.SetComputedValues(configs);
        realtimeMethod?.SetOutputValues(outputs);
        
        EventNotifier.Publish(new MeasuredValuesUpdatedNotification(method.Id));

        // The probe selection notice is sent only when a probe was found, and it carries the
        // probe's full updated type list.
        if (computedValueTypes != null)
        {
            var values = computedValueTypes.Select(o => o.ConvertTo<ComputedValueTypeDto>()).ToList();
            EventNotifier.Publish(new ProbeComputedValueSelectionChanged(request.Value.ProbeId, values));
        }

        // Custom values send one more notice carrying the selection state.
        if (request.Value.IsCustomValue)
        {
            EventNotifier.Publish(new CustomValueSelectionChanged(request.Value.ProbeId, request.IsSelected));
        }

        return Task.CompletedTask;
    }
}
