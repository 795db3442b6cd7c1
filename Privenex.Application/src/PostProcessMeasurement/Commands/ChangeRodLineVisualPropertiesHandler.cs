/*
 * Applies a request's display settings to one rod-line probe of the currently open method, then
 * announces the change. The handler finds the probe by id among the open method's probes and
 * overwrites its scale-range type, its custom minimum and maximum map values and its
 * strain-distribution flag. It then publishes a RodLineVisualPropertiesChanged notification and
 * returns an already completed task, so all of the work happens synchronously on the caller's
 * thread.
 */
using Privenex.Domain.Common;
using Privenex.Domain.Methods.Values;
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.PostProcessMeasurement.Notifications;
using Privenex.Infrastructure;
using Utility.QueueableRequest;
using Privenex.Domain.Probes.Reference;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using System.Linq;
using MediatR;
using Utils.Common.Extensions;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class ChangeRodLineVisualPropertiesHandler : IRequestHandler<ChangeRodLineVisualProperties>, IQueueableRequestHandler<ChangeRodLineVisualProperties>
    {
        private readonly IDomainApp _app;

        public ChangeRodLineVisualPropertiesHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(ChangeRodLineVisualProperties request, CancellationToken cancellationToken)
        {
            if (_app.Method == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Single throws if no probe, or more than one probe, has the requested id. The cast
            // throws InvalidCastException if the matching probe is not a RodLineProbe.
            RodLineProbe rodLineProbe = (RodLineProbe)_app.Method.Probes.Single(p => p.Id == request.ProbeId);
            rodLineProbe.MapScaleRangeType = request.ScaleType.ConvertTo<MapScaleRangeType>();
            rodLineProbe.CustomMinMapValue = request.CustomMinValue;
            rodLineProbe.CustomMaxMapValue = request.CustomMaxValue;
            rodLineProbe.ShowStrainDistribution = request.ShowStrainDistribution;

            // The notification is published only after all four properties are set, so listeners
            // read the complete new state.
            EventNotifier.Publish(new RodLineVisualPropertiesChanged());

            return Task.CompletedTask;
        }
    }
}
