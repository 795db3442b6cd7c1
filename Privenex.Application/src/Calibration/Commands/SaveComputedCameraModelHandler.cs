/*
 * Stores a computed camera model under the requested name as a CameraModelEntity, running the
 * repository save on a thread-pool thread.
 */
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Repositories;
using Privenex.Domain.Calibrations;
using Privenex.Application.Requests.Calibration.Commands;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    public class SaveComputedCameraModelHandler : IQueueableRequestHandler<SaveComputedCameraModel>
    {
        private readonly IRepository<CameraModelEntity> _repository;

        public SaveComputedCameraModelHandler(IRepository<CameraModelEntity> repository)
        {
            this._repository = repository;
        }
        
        public async Task Handle(SaveComputedCameraModel request, CancellationToken cancellationToken)
        {
            // The cast throws InvalidCastException unless the request holds a
            // Services.ComputedCameraModel.
            var cameraModel = ((Services.ComputedCameraModel)request.CameraModel).CameraModel;
            var entity = new CameraModelEntity(request.CameraModelName, cameraModel);
            // The token stops the work only if it is cancelled before Task.Run starts the save; a
            // save already running is not interrupted.
            await Task.Run(() => this._repository.Save(entity), cancellationToken);
        }
    }
}
