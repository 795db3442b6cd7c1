/*
 * Clears the computed data storage of the offline method the request identifies, then logs that it
 * is done. If TryGetOfflineMethodIdentity does not resolve a method, the handler returns at once.
 * Either way the work runs synchronously and the returned task is already completed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using JetBrains.Annotations;
using MediatR;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers | ImplicitUseTargetFlags.WithInheritors)]
    public class ClearComputedDataStorageHandler : IRequestHandler<ClearComputedDataStorage>, IQueueableRequestHandler<ClearComputedDataStorage>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ClearComputedDataStorageHandler));

        private readonly IDomainApp _app;

        public ClearComputedDataStorageHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(ClearComputedDataStorage request, CancellationToken cancellationToken)
        {
            // An unresolved method is a silent no-op: nothing is cleared, nothing is logged and no
            // exception is raised.
            if (!request.TryGetOfflineMethodIdentity(_app, out var method))
            {
                return Task.CompletedTask;
            }

            method.ClearDataStorage();
            Log.Info("Method DataStorage has been cleared.");
            return Task.CompletedTask;
        }
    }
}
