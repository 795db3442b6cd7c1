/*
 * Sets how one net probe of the open method colours its edges and scales its map, and then
 * publishes a change notification. Each call reads the open method from the domain app, locates
 * the probe by ID, and overwrites the edge value type, scale range and custom limits. It publishes
 * last, so listeners see the finished state.
 */
namespace Privenex.Application.PostProcessMeasurement.Commands
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Infrastructure;
    using Domain.Methods.Values;
    using Domain.Probes.Reference;
    using Requests.PostProcessMeasurement.Commands;
    using Requests.PostProcessMeasurement.Notifications;
    using Utility.QueueableRequest;
    using Utils.Common.Extensions;

    /// <summary>Handles setting net probe visual properties.</summary>
    public class ChangeNetProbeVisualPropertiesHandler :
        IQueueableRequestHandler<ChangeNetProbeVisualProperties>
    {
        private readonly Domain.Common.IDomainApp _app;

        // ---- Constructors ----------------

        public ChangeNetProbeVisualPropertiesHandler(Domain.Common.IDomainApp app)
        {
            _app = app;
        }

        // ---- Public methods ----------------

        /// <summary>Handles the request.</summary>
        /// <param name="request">Request to be handled, provided by framework.</param>
        /// <param name="cancellationToken">Cancellation token, provided by framework.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task Handle(ChangeNetProbeVisualProperties request, CancellationToken cancellationToken)
        {
            if (_app.Method is null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Single throws unless exactly one probe has this ID, and the cast throws if that
            // probe is not a net probe.
            var probe = (NetProbe)_app.Method.Probes.Single(p => p.Id == request.ProbeId);

            // Edge colouring uses the segment value type enum, so the request's edge value type is
            // converted to ColoredSegmentValueType.
            probe.ColoredEdgeValueType = request.EdgeValueType.ConvertTo<ColoredSegmentValueType>();
            probe.MapScaleRangeType = request.ScaleType.ConvertTo<MapScaleRangeType>();
            probe.CustomMinMapValue = request.CustomMinValue;
            probe.CustomMaxMapValue = request.CustomMaxValue;

            EventNotifier.Publish(new NetProbeVisualPropertiesChanged(request.SourceUpdateNeeded));
            return Task.CompletedTask;
        }
    }
}
