/*
 * Copies a request's colour-map settings onto one DIC area probe of the open method and then
 * announces the change. Each call looks up the open method and picks the probe by ID. It writes
 * the map value type, scale range, custom limits, colour scale kind, discrete step count and
 * display toggles, and finally publishes a notification carrying the request's source-update flag.
 * When no method is open, nothing is written or published.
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
    using Notifications = Requests.PostProcessMeasurement.Notifications;
    using Requests.PostProcessMeasurement.Commands;
    using Utility.QueueableRequest;
    using Utils.Common.Extensions;

    /// <summary>Handles setting visual properties.</summary>
    public class ChangeDicAreaVisualPropertiesHandler :
        IQueueableRequestHandler<ChangeDicAreaVisualProperties>
    {
        private readonly Domain.Common.IDomainApp _app;

        // ---- Constructors ----------------

        public ChangeDicAreaVisualPropertiesHandler(Domain.Common.IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        // ---- Public methods ----------------

        /// <summary>Handles the request.</summary>
        /// <param name="request">Request to be handled, provided by framework.</param>
        /// <param name="cancellationToken">Cancellation token, provided by framework.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task Handle(ChangeDicAreaVisualProperties request, CancellationToken cancellationToken)
        {
            if (_app.Method is null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Fails before any property is written if the ID matches no probe, several probes, or
            // a probe of another kind.
            var probe = (DicAreaProbe)_app.Method.Probes.Single(p => p.Id == request.ProbeId);

            // Request enums are converted to their domain counterparts with ConvertTo; the custom
            // min and max are copied as given, with no ordering check here.
            probe.MapValueType = request.MapValueType.ConvertTo<MapValueType>();
            probe.MapScaleRangeType = request.ScaleRangeType.ConvertTo<MapScaleRangeType>();
            probe.CustomMinMapValue = request.CustomMinValue;
            probe.CustomMaxMapValue = request.CustomMaxValue;
            probe.ColorScaleType = request.ColorScaleType.ConvertTo<Domain.Settings.DicAreaColorScaleType>();
            probe.DiscreteColorScaleSteps = request.DiscreteScaleSteps;
            probe.ShowWireframe = request.ShowWireframe;
            probe.ShowContours = request.ShowContours;
            probe.HideColorMap = request.HideColorMap;

            EventNotifier.Publish(new Notifications.DicAreaVisualPropertiesChanged(request.SourceUpdateNeeded));
            return Task.CompletedTask;
        }
    }
}
