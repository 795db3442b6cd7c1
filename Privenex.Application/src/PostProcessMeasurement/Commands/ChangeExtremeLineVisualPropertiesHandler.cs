/*
 * Updates the colour-scale settings and the strain-distribution toggle of one extreme-line probe
 * in the open method, then publishes a change notification. The open method is read from the
 * domain app on each call, and the probe is found by ID and cast. Its fields are overwritten in
 * place, and the notification is raised only once all of them are set.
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

    /// <summary>Handles setting extreme line visual properties.</summary>
    public class ChangeExtremeLineVisualPropertiesHandler :
        IQueueableRequestHandler<ChangeExtremeLineVisualProperties>
    {
        private readonly Domain.Common.IDomainApp _app;

        // ---- Constructors ----------------

        public ChangeExtremeLineVisualPropertiesHandler(Domain.Common.IDomainApp app)
        {
            _app = app;
        }

        // ---- Public methods ----------------

        /// <summary>Handles the request.</summary>
        /// <param name="request">Request to be handled, provided by framework.</param>
        /// <param name="cancellationToken">Cancellation token, provided by framework.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task Handle(ChangeExtremeLineVisualProperties request, CancellationToken cancellationToken)
        {
            if (_app.Method is null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Throws if the ID matches no probe or several, or if the single match is not an
            // extreme-line probe.
            var probe = (ExtremeLineProbe)_app.Method.Probes.Single(p => p.Id == request.ProbeId);

            probe.MapScaleRangeType = request.ScaleType.ConvertTo<MapScaleRangeType>();
            probe.CustomMinMapValue = request.CustomMinValue;
            probe.CustomMaxMapValue = request.CustomMaxValue;
            probe.ShowStrainDistribution = request.ShowStrainDistribution;

            // This notification is built with no arguments, so it carries no source-update flag.
            EventNotifier.Publish(new ExtremeLineVisualPropertiesChanged());
            return Task.CompletedTask;
        }
    }
}
