/*
 * Replaces the adjustable graph configuration of the method named in the request. The new
 * configuration is built from the request's axis DTOs, with each DTO's computed value type
 * converted to the domain enum and paired with its probe id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Application.Common.Requests;
using Privenex.Domain.Common;
using Privenex.Domain.Graphs;
using Privenex.Domain.Methods.Values;

using Utils.Common.Extensions;
using MediatR;

namespace Privenex.Application.Methods.Commands
{
    public class SetAdjustableGraphConfigHandler : IRequestHandler<Application.Requests.Methods.Commands.SetAdjustableGraphConfig>
    {
        public SetAdjustableGraphConfigHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task Handle(Application.Requests.Methods.Commands.SetAdjustableGraphConfig request, CancellationToken cancellationToken)
        {
            // Unlike the probe handlers, a request that resolves to no method is an error here
            // rather than a silent return.
            if (!request.TryGetMethodIdentity(_app, out var method))
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var configDto = request.Config;

            // The x axis is optional: a null XAxisValue leaves it null in the new config.
            ProbeValueId xAxisProbeValueId = null;

            if (configDto.XAxisValue != null)
            {
                var xAxisComputedValueType = configDto.XAxisValue.ComputedValueType.ConvertTo<ComputedValueType>();
                xAxisProbeValueId = new ProbeValueId(configDto.XAxisValue.ProbeId, xAxisComputedValueType);
            }

            // Every y-axis entry is converted in the order given. An empty list gives a config
            // with no y values.
            var yAxisProbeValueIds = configDto.YAxisValues.Select(o => new ProbeValueId(o.ProbeId, o.ComputedValueType.ConvertTo<ComputedValueType>())).ToList();

            method.MethodConfig.AdjustableGraphConfig = new AdjustableGraphConfig(xAxisProbeValueId, yAxisProbeValueIds);

            return Task.CompletedTask;
        }

        private readonly IDomainApp _app;
    }
}
