using System;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Repositories;
using Utils.Logger;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// A handler <see cref="RevertMethod"/> handling the request of the measurer application.
    /// </summary>
    public class RevertMethodHandler : IQueueableRequestHandler<RevertMethod>
    {
        /// <summary>
        /// Logger for this class.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(RevertMethodHandler));

        /// <summary>
        /// An offline method repository for 2D methods.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;

        /// <summary>
        /// An offline method repository for 3D methods.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        /// <summary>
        /// A constructor.
        /// </summary>
        /// <param name="offlineMethodRepository">An offline method repository for 2D methods.</param>
        /// <param name="offlineMethod3dRepository">An offline method repository for 3D methods.</param>
        public RevertMethodHandler(IOfflineMethod2dRepository offlineMethodRepository, IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            // The constructor parameter for the 2D repository is named without "2d", but it is
            // stored as the 2D repository.
            _offlineMethod2dRepository = offlineMethodRepository ?? throw new ArgumentNullException(nameof(offlineMethodRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        /// <summary>
        /// Removes in-edit method from repository.
        /// </summary>
        /// <param name="request">A request</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A void task.</returns>
        public Task Handle(RevertMethod request, CancellationToken cancellationToken)
        {
            // The request is checked explicitly because its Is3D and MethodId are read below.
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var offlineMethodRepository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            // Removes the in-edit offline method by id from the repository matching Is3D; a wrong
            // flag targets the other repository.
            offlineMethodRepository.Remove(request.MethodId);

            // The log is written after removal, so an exception from Remove leaves no "reverted"
            // entry.
            Log.Info(request.Is3D? $"3D offline method '{request.MethodId}' reverted." : $"2D offline method '{request.MethodId}' reverted.");

            return Task.CompletedTask;
        }
    }
}
