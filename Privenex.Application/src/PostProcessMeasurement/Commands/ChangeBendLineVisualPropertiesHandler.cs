/*
 * Applies visual settings from a request to one bend-line probe of the open method, then publishes
 * a notification so views can react. Each call reads the currently open method from the domain app
 * and finds the probe by ID. It then overwrites the probe's segment colouring, scale range, custom
 * map limits and maximum radius, and only after that raises the change event.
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

    /// <summary>Handles setting bend-line visual properties.</summary>
    public class ChangeBendLineVisualPropertiesHandler :
        IQueueableRequestHandler<ChangeBendLineVisualProperties>
    {
        /// <summary>
        /// Method is read from this on every call rather than cached, so the handler always works
        /// on whichever method is open at that moment.
        /// </summary>
        private readonly Domain.Common.IDomainApp _app;

        // ---- Constructors ----------------

        public ChangeBendLineVisualPropertiesHandler(Domain.Common.IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        // ---- Public methods ----------------

        /// <summary>Handles the request.</summary>
        /// <param name="request">Request to be handled, provided by framework.</param>
        /// <param name="cancellationToken">Cancellation token, provided by framework.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task Handle(ChangeBendLineVisualProperties request, CancellationToken cancellationToken)
        {
            if (_app.Method is null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Single throws when no probe or more than one probe has the ID, and the cast throws
            // when the match is not a bend-line probe; in either case no property has been changed
            // yet.
            var probe = (BendLineProbe)_app.Method.Probes.Single(p => p.Id == request.ProbeId);

            probe.ColoredSegmentValueType = request.SegmentValueType.ConvertTo<ColoredSegmentValueType>();
            probe.MapScaleRangeType = request.ScaleType.ConvertTo<MapScaleRangeType>();
            probe.CustomMinMapValue = request.CustomMinValue;
            probe.CustomMaxMapValue = request.CustomMaxValue;
            probe.MaxRadius = request.MaxRadius;

            // Published after every property is set, so listeners read the final values; the
            // request's source-update flag is passed through unchanged.
            EventNotifier.Publish(new BendLineVisualPropertiesChanged(request.SourceUpdateNeeded));
            return Task.CompletedTask;
        }
    }
}
