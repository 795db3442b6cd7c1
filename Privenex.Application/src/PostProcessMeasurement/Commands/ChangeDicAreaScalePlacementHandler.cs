namespace Privenex.Application.PostProcessMeasurement.Commands
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Domain.Probes.Reference;
    using Requests.PostProcessMeasurement.Commands;
    using Utility.QueueableRequest;

    /// <summary>Handles setting the scale placement of a DIC area.</summary>
    public class ChangeDicAreaScalePlacementHandler :
        IQueueableRequestHandler<ChangeDicAreaScalePlacement>
    {
        private readonly Domain.Common.IDomainApp _app;

        // ---- Constructors ----------------

        public ChangeDicAreaScalePlacementHandler(Domain.Common.IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        // ---- Public methods ----------------

        /// <summary>Handles the request.</summary>
        /// <param name="request">Request to be handled, provided by framework.</param>
        /// <param name="cancellationToken">Cancellation token, provided by framework.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task Handle(ChangeDicAreaScalePlacement request, CancellationToken cancellationToken)
        {
            // Probes exist only on an open method.
            if (_app.Method is null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Single throws when the ID matches no probe or several. The cast throws for probes
            // that are not DIC areas.
            var probe = (DicAreaProbe)_app.Method.Probes.Single(p => p.Id == request.ProbeId);

            probe.ScaleIsVertical = request.IsVertical;
            // Unlike the other probe handlers, no change notification is published here.
            probe.ScaleWindowRelativePosition = request.WindowRelativePosition;

            return Task.CompletedTask;
        }
    }
}
