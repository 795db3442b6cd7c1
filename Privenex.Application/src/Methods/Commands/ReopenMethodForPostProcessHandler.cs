/*
 * Handles the queueable request that reopens the currently open offline method for
 * post-processing. The application's current method must be an OfflineMethod. It is reloaded from
 * storage through the base class, using its id, record name and 3D flag. The fresh instance is
 * handed to the application, and the base class's post-open step completes the work.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Application.Common.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    public class ReopenMethodForPostProcessHandler : OpenMethodHandlerBase, IQueueableRequestHandler<Application.Requests.Methods.Commands.ReopenMethodForPostProcessCommand>, IRequestHandler<Application.Requests.Methods.Commands.ReopenMethodForPostProcessCommand>
    {
        public ReopenMethodForPostProcessHandler(
            IDomainApp app,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IProbeIdGeneratorServiceInternal probeIdGeneratorService) : base(realtimeMethod2dRepository, realtimeMethod3dRepository, offlineMethod2dRepository, offlineMethod3dRepository, probeIdGeneratorService)
        {
            _app = app ?? throw new System.ArgumentNullException(nameof(app));
        }

        public Task Handle(Application.Requests.Methods.Commands.ReopenMethodForPostProcessCommand request, CancellationToken cancellationToken)
        {
            // Any other current method, or none at all, fails here. The pattern variable holds the
            // in-memory instance whose id, record name and 3D flag drive the reload.
            if (!(_app.Method is OfflineMethod onlineOfflineMethod))
            {
                throw new InvalidOperationException("No offline method is currently open.");
            }

            Log.Info($"Reopening method '{onlineOfflineMethod.Id}'...");

            OfflineMethod offlineMethod = LoadOfflineMethod(onlineOfflineMethod.Id, onlineOfflineMethod.RecordName, onlineOfflineMethod.Is3D);
            // The application is switched to the reloaded instance before the post-open step runs
            // on that same instance.
            _app.ReopenMethod(offlineMethod);

            PostOpenMethod(offlineMethod);
            
            return Task.CompletedTask;
        }

        private static readonly Utils.Logger.ILogger Log = Utils.Logger.LogManager.GetLogger(typeof(ReopenMethodForPostProcessHandler));
        
        private readonly IDomainApp _app;
    }
}
