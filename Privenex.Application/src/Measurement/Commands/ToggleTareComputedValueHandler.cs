/*
 * Toggles tare for one computed value of one probe on the running realtime method computer. The
 * probe value id is built from the request's probe id and its value type, converted to the domain
 * ComputedValueType.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using MediatR;
using Utility.QueueableRequest;
using Utils.Common.Extensions;


namespace Privenex.Application.Measurement.Commands
{
    public class ToggleTareComputedValueHandler : IQueueableRequestHandler<ToggleTareComputedValue>
    {
        private readonly IDomainApp _app;

        public ToggleTareComputedValueHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(ToggleTareComputedValue request, CancellationToken cancellationToken)
        {
            // The open method is only checked for existence. The work goes to the method computer,
            // which must be a realtime one, so an idle or non-realtime computer throws.
            if (!request.TryGetRealtimeMethodIdentity(_app, out _))
                return Task.CompletedTask;

            if (!(_app.MethodComputer is IRealtimeMethodComputer realtimeMethodComputer))
                throw new InvalidOperationException("A realtime method must be running for this operation.");
            
            var valueType = request.ValueType.ConvertTo<ComputedValueType>();
            
            var probeValueId = new ProbeValueId(request.ProbeId, valueType);
            realtimeMethodComputer.ToggleTare(probeValueId);
            return Task.CompletedTask;
        }
    }
}
