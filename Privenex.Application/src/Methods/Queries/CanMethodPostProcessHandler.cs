using System;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Domain.Methods;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// A handler <see cref="CanMethodPostProcess"/> handling the request of the app.
    /// </summary>
    public class CanMethodPostProcessHandler : IQueueableRequestHandler<CanMethodPostProcess, bool>
    {
        /// <summary>
        /// A domain application instance.
        /// </summary>
        private readonly IDomainApp _app;

        /// <summary>
        /// An offline method repository for 2D methods.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;

        /// <summary>
        /// An offline method repository for 3D methods.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="app">A domain application.</param>
        /// <param name="offlineMethod2dRepository">An offline method repository for 2D methods.</param>
        /// <param name="offlineMethod3dRepository">An offline method repository for 3D methods.</param>
        public CanMethodPostProcessHandler(IDomainApp app, IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            // All three dependencies are checked here so that Handle can use them without null
            // checks.
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        /// <summary>
        /// Returns indication whether the realtime method have recorded data.
        /// </summary>
        /// <param name="request">A query.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A void task.</returns>
        public Task<bool> Handle(CanMethodPostProcess request, CancellationToken cancellationToken)
        {
            // A request that does not resolve to a realtime method answers false, not an error.
            if (!request.TryGetRealtimeMethodIdentity(_app, out RealtimeMethod realtimeMethod))
            {
                return Task.FromResult(false);
            }

            // The recording check uses the method id and its camera count, so changing the camera
            // setup can change the answer. Is3D on the method picks the repository.
            var result = ((realtimeMethod.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository).HasRecordedData(realtimeMethod.Id, realtimeMethod.ImageSetup.CameraCount));
            return Task.FromResult(result);
        }
    }
}
