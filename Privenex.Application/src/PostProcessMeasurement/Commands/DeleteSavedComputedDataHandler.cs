using System;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Repositories;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    /// <summary>
    /// A handler <see cref="DeleteSavedComputedData"/> handling the request of the measurer application.
    /// </summary>
    public class DeleteSavedComputedDataHandler : IRequestHandler<DeleteSavedComputedData>
    {
        /// <summary>
        /// A off-line method repository instance.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;

        /// <summary>
        /// A off-line method repository instance.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="offlineMethod2dRepository">A 2d off-line method repository instance.</param>
        /// <param name="offlineMethod3dRepository">A 3d off-line method repository instance.</param>
        public DeleteSavedComputedDataHandler(IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            // The fields are typed as the shared base interface so that Handle can pick either
            // repository with one expression.
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        /// <summary>
        /// Removes the saved dataset from the file system.
        /// </summary>
        /// <param name="request">A request</param>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>A void task.</returns>
        public Task Handle(DeleteSavedComputedData request, CancellationToken cancellationToken)
        {
            (request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository).RemoveComputedData(request.MethodId, request.RecordName, request.DatasetName);
            // Is3D alone selects the repository; a 3D dataset sent with Is3D false is looked up in
            // the 2D repository instead. The dataset is addressed by method id, record name and
            // dataset name together.
            return Task.CompletedTask;
        }
    }
}
