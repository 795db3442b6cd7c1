/*
 * Removes a camera model entity from its repository under the name given in the request and
 * completes synchronously.
 */
using Utility.QueueableRequest;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Domain.Repositories;
using Privenex.Domain.Calibrations;

namespace Privenex.Application.Calibration.Commands
{
    public class DeleteCameraModelFileHandler : IQueueableRequestHandler<DeleteCameraModelFile>
    {
        private readonly IRepository<Domain.Calibrations.CameraModelEntity> _repository;

        public DeleteCameraModelFileHandler(IRepository<Domain.Calibrations.CameraModelEntity> repository)
        {
            _repository = repository;
        }

        public Task Handle(DeleteCameraModelFile request, CancellationToken cancellationToken)
        {
            // No existence check comes first, so the outcome for an unknown name depends on the
            // repository's Remove.
            _repository.Remove(request.CameraModelName);
            return Task.CompletedTask;
        }
    }
}
