/*
 * Applies edited computed and output value settings to the identified realtime method while no
 * measurement runs. Averaging, tare and threshold fields from the request's assigned values are
 * copied in place onto the matching existing computed configs. Then the output list is replaced,
 * the triggered recording flag is set and a values-updated notification is published.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Common;
using Privenex.Domain.Methods.Values;
using Privenex.Infrastructure;
using MediatR;
using Utility.QueueableRequest;
using Utils.Common.Extensions;

namespace Privenex.Application.Measurement.Commands;

public class UpdateOutputValuesHandler : IQueueableRequestHandler<UpdateOutputValues>, IRequestHandler<UpdateOutputValues>
{
    private readonly IDomainApp _app;

    public UpdateOutputValuesHandler(IDomainApp app)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task Handle(UpdateOutputValues request, CancellationToken cancellationToken)
    {
        if (!request.TryGetRealtimeMethodIdentity(_app, out var method))
        {
            return Task.CompletedTask;
        }

        if (_app.MethodComputer != null)
        {
            throw new InvalidOperationException("Cannot move probes when measurement is running.");
        }

        // Every converted config must match exactly one existing config by id. No match throws
        // with the probe id, and more than one makes SingleOrDefault throw. Configs updated before
        // a throw keep their new values.
        var computedValues = MethodAssembler.ComputedConfigDtoToDomain(request.AssignedValues.Values).ToList();
        foreach (var computedConfig in computedValues)
        {
            var valueConfig = method.ComputedValues.SingleOrDefault(item => item.Id == computedConfig.Id);
            if (valueConfig == null)
            {
                throw new InvalidOperationException("No matching config found for " + computedConfig.Id.ProbeId);
            }

            valueConfig.AveragingSec = computedConfig.AveragingSec;
            valueConfig.TareValue = computedConfig.TareValue;
            valueConfig.TareAtStart = computedConfig.TareAtStart;
            valueConfig.ThresholdValue = computedConfig.ThresholdValue;
            valueConfig.ThresholdCondition = computedConfig.ThresholdCondition.ConvertTo<ThresholdConditionType>();
        }

        // Outputs are rebuilt from the same assigned values and replace the method's whole list,
        // so outputs missing from the request are removed.
        var outputValues = MethodAssembler.OutputConfigDtoToDomain(request.AssignedValues.Values).ToList();
        method.SetOutputValues(outputValues);
        method.MeasurementConfig.IsTriggeredRecordingModeEnabled = request.AssignedValues.IsTriggeredRecordingModeEnabled;

        EventNotifier.Publish(new MeasuredValuesUpdatedNotification(method.Id));
        return Task.CompletedTask;
    }
}
