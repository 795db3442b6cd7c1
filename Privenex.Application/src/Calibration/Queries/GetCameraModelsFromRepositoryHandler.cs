/*
 * Returns the names from the camera-model repository's FindAll in an already completed task,
 * without loading any model and in whatever order and form the repository hands them back.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    public class GetCameraModelsFromRepositoryHandler : IQueueableRequestHandler<GetCameraModelsFromRepository, IEnumerable<string>>
    {
        private readonly IRepository<CameraModelEntity> _repository;

        public GetCameraModelsFromRepositoryHandler(IRepository<CameraModelEntity> repository)
        {
            _repository = repository;
        }

        public Task<IEnumerable<string>> Handle(GetCameraModelsFromRepository request, CancellationToken cancellationToken)
        {
            return Task.FromResult(_repository.FindAll());
        }
    }
}
