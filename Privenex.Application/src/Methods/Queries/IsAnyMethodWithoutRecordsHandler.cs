using System;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Repositories;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// A handler <see cref="IsAnyMethodWithoutRecords"/> handling the request of the measurer application.
    /// </summary>
    public class IsAnyMethodWithoutRecordsHandler : IQueueableRequestHandler<IsAnyMethodWithoutRecords, bool>
    {
        /// <summary>
        /// A realtime method repository instance.
        /// </summary>
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;

        /// <summary>
        /// A realtime method repository instance.
        /// </summary>
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;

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
        /// <param name="realtimeMethod2dRepository">A realtime method repository for 2D methods.</param>
        /// <param name="realtimeMethod3dRepository">A realtime method repository for 3D methods.</param>
        /// <param name="offlineMethod2dRepository">An offline method repository for 2D methods.</param>
        /// <param name="offlineMethod3dRepository">An offline method repository for 3D methods.</param>
        public IsAnyMethodWithoutRecordsHandler(IRealtimeMethod2dRepository realtimeMethod2dRepository, IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            // All four repositories are checked here so that both the 2D and the 3D branch can be
            // used without null checks.
            _realtimeMethod2dRepository = realtimeMethod2dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod2dRepository));
            _realtimeMethod3dRepository = realtimeMethod3dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod3dRepository));
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        /// <summary>
        /// Returns whether any realtime method of the requested kind has no record folder.
        /// </summary>
        /// <param name="request">A request</param>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>True if a method without a record folder was found; otherwise false.</returns>
        public Task<bool> Handle(IsAnyMethodWithoutRecords request, CancellationToken cancellationToken)
        {
            // The 2D or 3D pair is chosen together, so realtime ids are always looked up in the
            // offline repository of the same kind.
            var realtimeRepository = request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            var offlineRepository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;

            // The loop stops at the first method that has no latest record folder. With no realtime
            // methods, the result is false.
            foreach (var methodId in realtimeRepository.FindAll())
            {
                if (offlineRepository.GetLatestRecordFolder(methodId)==null)
                {
                    return Task.FromResult(true);
                }
            }

            return Task.FromResult(false);
        }
    }
}
