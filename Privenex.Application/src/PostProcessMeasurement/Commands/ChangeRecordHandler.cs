namespace Privenex.Application.PostProcessMeasurement.Commands
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Common.Requests;
    using Common.Services;
    using Domain.Methods;
    using Domain.Repositories;
    using Methods.Commands;
    using Requests.PostProcessMeasurement.Commands;
    using Utility.QueueableRequest;
    using Utils.Logger;

    /// <summary>Handles changing the file the open offline method is based on.</summary>
    public class ChangeRecordHandler :
        OpenMethodHandlerBase,
        IQueueableRequestHandler<ChangeRecord>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ChangeRecordHandler));

        private readonly Domain.Common.IDomainApp _app;

        /// <summary>Initializes a new instance of the <see cref="ChangeRecordHandler" /> class.</summary>
        /// <param name="app">The <see cref="Domain.Common.IDomainApp" />.</param>
        /// <param name="realtimeMethod2dRepository">Repository of realtime methods.</param>
        /// <param name="realtimeMethod3dRepository">Repository of realtime methods.</param>
        /// <param name="offlineMethod2dRepository">Repository of offline methods.</param>
        /// <param name="offlineMethod3dRepository">Repository of offline methods.</param>
        /// <param name="probeIdGeneratorService">Service generating probe ID service.</param>
        public ChangeRecordHandler(
            Domain.Common.IDomainApp app,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IProbeIdGeneratorServiceInternal probeIdGeneratorService)
            : base(
                realtimeMethod2dRepository,
                realtimeMethod3dRepository,
                offlineMethod2dRepository,
                offlineMethod3dRepository,
                probeIdGeneratorService)
        {
            _app = app;
        }

        // ---- Public methods ----------------

        /// <summary>Handles the request.</summary>
        /// <param name="request">Request to be handled, provided by framework.</param>
        /// <param name="cancellationToken">Cancellation token, provided by framework.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task Handle(ChangeRecord request, CancellationToken cancellationToken)
        {
            // The identity taken from the request selects which open offline method is changed.
            if (!request.TryGetOfflineMethodIdentity(_app, out var offlineMethod))
            {
                throw new InvalidOperationException("Offline method must be open.");
            }

            // Switching records is refused once data are computed, so results always match the
            // record they came from.
            if (offlineMethod.DataStorage is not null)
            {
                throw new InvalidOperationException("Cannot change record when data are computed.");
            }

            Log.Info($"Changing Record to '{request.RecordName}'.");

            // The method is reloaded with its own ID and 3D flag, so only the record changes.
            var newMethod = LoadOfflineMethod(offlineMethod.Id, request.RecordName, offlineMethod.Is3D);
            // The app must hold the new method before the post-open step runs on it.
            _app.ReopenMethod(newMethod);
            // This runs the shared post-open step from the base handler on the new method.
            PostOpenMethod(newMethod);
            return Task.CompletedTask;
        }
    }
}
