/*
 * Sets the tare value and tare-at-start flag of one computed value on the identified realtime
 * method, refusing while a measurement runs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using MediatR;
using Utility.QueueableRequest;
using Utils.Common.Extensions;

namespace Privenex.Application.Measurement.Commands;

public class UpdateTareConfigHandler : IQueueableRequestHandler<UpdateTareConfig>, IRequestHandler<UpdateTareConfig>
{
    private readonly IDomainApp _app;

    public UpdateTareConfigHandler(IDomainApp app)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task Handle(UpdateTareConfig request, CancellationToken cancellationToken)
    {
        if (!request.TryGetRealtimeMethodIdentity(_app, out var method))
        {
            return Task.CompletedTask;
        }

        if (_app.MethodComputer != null)
        {
            throw new InvalidOperationException("Cannot update computed values while measurement is running.");
        }

        // The config is found by probe id and converted value type together. A missing match
        // throws ArgumentException, and two matches make SingleOrDefault throw.
        var valueType = request.ValueType.ConvertTo<ComputedValueType>();
        var config = method.ComputedValues.SingleOrDefault(item => item.Id.ProbeId == request.ProbeId && item.Id.ValueType == valueType);
        if (config == null)
        {
            throw new ArgumentException("Value configuration not found!");
        }

        // The existing config object is changed in place, so no setter on the method is called and
        // no notification is published.
        config.TareValue = request.TareValue;
        config.TareAtStart = request.TareAtStart;
        return Task.CompletedTask;
    }
}
