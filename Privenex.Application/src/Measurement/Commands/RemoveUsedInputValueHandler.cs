/*
 * Removes every input value belonging to one probe from the open realtime method, together with
 * that probe's computed values and the output values built on them, then publishes a
 * measured-values-updated notification for the method. If no matching realtime method is open, the
 * request is ignored. Changes are refused while a measurement computer is running.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using Privenex.Infrastructure;
using MediatR;
using Utility.QueueableRequest;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Inputs;

namespace Privenex.Application.Measurement.Commands
{
    public class RemoveUsedInputValueHandler : IQueueableRequestHandler<RemoveUsedInputValue>
    {
        private readonly IDomainApp _app;

        public RemoveUsedInputValueHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(RemoveUsedInputValue request, CancellationToken cancellationToken)
        {
            // A request for a realtime method that is not open is not an error; it simply does
            // nothing.
            if (!request.TryGetRealtimeMethodIdentity(_app, out var method))
                return Task.CompletedTask;

            if (_app.MethodComputer != null)
                throw new InvalidOperationException("Cannot update used input values when measurement is running.");

            if (!request.ValueConfig.IsInputValue)
                throw new ArgumentException("Only input values are expected.");

            // Filtering is by probe id, not by single value, so every computed and input value
            // sharing the config's probe is dropped at once.
            var computedValues = method.ComputedValues
                .Where(o => o.Id.ProbeId != request.ValueConfig.ProbeId)
                .ToList();

            var inputValues = method.InputValues
                .Where(o => o.Id.ProbeId != request.ValueConfig.ProbeId)
                .ToList();

            // An output value survives only if its probe value id matches a computed value that
            // was kept; for example, removing probe 3 drops every output whose probe value id
            // belongs to probe 3.
            var probeValueIds = computedValues.Select(o => o.Id);

            var outputValues = method.OutputValues.Where(o => probeValueIds.Contains(o.ProbeValueId)).ToList();
            
            // All three lists are built from the original collections before the first setter
            // runs, so no setter changes what the others receive.
            method.SetComputedValues(computedValues);
            method.SetInputValues(inputValues);
            method.SetOutputValues(outputValues);

            EventNotifier.Publish(new MeasuredValuesUpdatedNotification(method.Id));

            return Task.CompletedTask;
        }
    }
}
