/*
 * Renames a stored camera model after confirming that the current name exists, then logs both the
 * old and the new name.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Calibration.Commands
{
    public class RenameCameraModelHandler : IRequestHandler<RenameCameraModel>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(RenameCameraModelHandler));
        private readonly IRepository<CameraModelEntity> _repository;

        public RenameCameraModelHandler(IRepository<CameraModelEntity> repository)
        {
            _repository = repository;
        }

        public Task Handle(RenameCameraModel request, CancellationToken cancellationToken)
        {
            // A missing source name throws InvalidOperationException before the repository
            // changes. Whether the new name is free is left to Rename.
            if (!_repository.Contains(request.CameraModelId))
                throw new InvalidOperationException("The camera model of the specified name does not exist.");

            _repository.Rename(request.CameraModelId, request.NewCameraModelId);

            // The log entry is written only after Rename returns, so a rename that throws leaves
            // no entry.
            Log.Info($"Camera model '{request.CameraModelId}' renamed to '{request.NewCameraModelId}'.");
            return Task.CompletedTask;
        }
    }
}
