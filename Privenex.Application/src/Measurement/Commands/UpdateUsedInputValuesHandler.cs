/*
 * Replaces the input values of the identified realtime method while no measurement runs. Every
 * assigned value must be an input value. The assigned values become both the method's input
 * configs and the input part of its computed values. Output values are then pruned to those whose
 * id still names a computed value, all three lists are set, and a notification is published.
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
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Infrastructure;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Commands;

public class UpdateUsedInputValuesHandler : IQueueableRequestHandler<UpdateUsedInputValues>, IRequestHandler<UpdateUsedInputValues>
{
    private readonly IDomainApp _app;

    public UpdateUsedInputValuesHandler(IDomainApp app)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task Handle(UpdateUsedInputValues request, CancellationToken cancellationToken)
    {
        if (!request.TryGetRealtimeMethodIdentity(_app, out var method))
        {
            return Task.CompletedTask;
        }

        if (_app.MethodComputer != null)
        {
            throw new InvalidOperationException("Cannot update used input values when measurement is running.");
        }

        if (request.AssignedValues.Any(o => o.IsInputValue == false))
        {
            throw new ArgumentException("Only input values are expected.");
        }

        var inputs = MethodAssembler.ComputedConfigDtoToDomain(request.AssignedValues);
        // Non-input computed values are kept and the new inputs appended, so any earlier input
        // entry not in the request is dropped.
        var computed = method.ComputedValues.Where(o => o.Id.IsInput == false).ToList();
        computed.AddRange(inputs);

        var inputConfigs = MethodAssembler.InputConfigDtoToDomain(request.AssignedValues).ToList();

        // The id sequence is lazy and is enumerated again for each output, but it reads the local
        // list, so outputs bound to removed inputs are filtered out.
        var computedProbeValueId = computed.Select(o => o.Id);
        var outputValues = method.OutputValues.Where(o => computedProbeValueId.Contains(o.ProbeValueId)).ToList();

        method.SetComputedValues(computed);
        method.SetInputValues(inputConfigs);
        method.SetOutputValues(outputValues);

        EventNotifier.Publish(new MeasuredValuesUpdatedNotification(method.Id));
        return Task.CompletedTask;
    }
}
