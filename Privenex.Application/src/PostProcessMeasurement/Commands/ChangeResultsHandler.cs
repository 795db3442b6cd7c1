/*
 * Switches the open offline method to a different stored results set of the same record. The
 * handler checks that an offline method is open and already showing results, then picks the 2D or
 * 3D repository from that method. It loads the named results for the current method ID and record
 * name and hands the loaded method to ReopenMethod. Nothing is saved along the way.
 */
namespace Privenex.Application.PostProcessMeasurement.Commands
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Common.Requests;
    using Domain.Methods;
    using Domain.Repositories;
    using Requests.PostProcessMeasurement.Commands;
    using Utility.QueueableRequest;
    using Utils.Logger;

    /// <summary>Handles changing the results shown by the open offline method.</summary>
    public class ChangeResultsHandler :
        IQueueableRequestHandler<ChangeResults>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ChangeResultsHandler));

        /// <summary>
        /// Supplies the open method whose ID, record name and 3D flag decide where the new results
        /// are loaded from.
        /// </summary>
        private readonly Domain.Common.IDomainApp _app;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        /// <summary>Initializes a new instance of the <see cref="ChangeResultsHandler" /> class.</summary>
        public ChangeResultsHandler(
            Domain.Common.IDomainApp app,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _app = app;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
        }

        // ---- Public methods ----------------

        /// <summary>Handles the request.</summary>
        /// <param name="request">Request to be handled, provided by framework.</param>
        /// <param name="cancellationToken">Cancellation token, provided by framework.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task Handle(ChangeResults request, CancellationToken cancellationToken)
        {
            if (!request.TryGetOfflineMethodIdentity(_app, out var offlineMethod))
            {
                throw new InvalidOperationException("Offline method must be open.");
            }

            if (offlineMethod.ResultsInfo is null)
            {
                throw new InvalidOperationException(
                    "Cannot change results when the method is not open for viewing results.");
            }

            Log.Info($"Changing Results to '{request.ResultsName}'.");

            // The repository follows the open method's Is3D value, not anything carried on the
            // request.
            var repository = offlineMethod.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            // The record name comes from the open method and only the results name from the
            // request, so the reopened method stays on the same record and differs only in which
            // results it shows.
            var newMethod = repository.CreateRecordRepository(offlineMethod.Id).LoadResults(
                offlineMethod.RecordName,
                request.ResultsName);
            _app.ReopenMethod(newMethod);
            return Task.CompletedTask;
        }
    }
}
