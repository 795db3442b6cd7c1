using System;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Repositories;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    /// <summary>
    /// A handler <see cref="DeleteLocalCalibration3D"/> handling the request of the measurer application.
    /// </summary>
    public class DeleteLocalCalibration3DHandler : IRequestHandler<DeleteLocalCalibration3D>
    {
        /// <summary>
        /// A off-line method repository instance.
        /// </summary>
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="offlineMethod3dRepository">A off-line method repository instance.</param>
        public DeleteLocalCalibration3DHandler(IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        /// <summary>
        /// Removes the method local calibration data from the file system, which are saved locally.
        /// </summary>
        /// <param name="request">A request</param>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>A void task.</returns>
        public Task Handle(DeleteLocalCalibration3D request, CancellationToken cancellationToken)
        {
            // Removes only the locally saved 3D calibration of the named method; the method itself
            // and its recordings are untouched.
            _offlineMethod3dRepository.RemoveLocalCalibration(request.MethodName);
            // The removal runs synchronously, so the returned task is already complete.
            return Task.CompletedTask;
        }
    }
}
