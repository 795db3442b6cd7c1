/*
 * Seeds the camera model repository from a folder named cameraModels under the application's base
 * directory, then deletes that folder. The deletion makes the step effectively one-time: on later
 * calls the folder is missing, and the handler returns at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Privenex.Domain.Repositories;
using Privenex.Application.Requests.Calibration.Commands;
using MediatR;
using Utils.Logger;
using Utility.QueueableRequest;
 
namespace Privenex.Application.Calibration.Commands
{
    public class InitializeCameraModelRepositoryHandler : IRequestHandler<InitializeCameraModelRepository>
    {
        private const string InitialCameraModelFolderName = "cameraModels";
        private readonly ICameraModelRepository _repository;

        public InitializeCameraModelRepositoryHandler(ICameraModelRepository repository)
        {
            _repository = repository;
        }
        
        public async Task Handle(InitializeCameraModelRepository request, CancellationToken cancellationToken)
        {
            string initialCameraModelsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, InitialCameraModelFolderName);
            if (!Directory.Exists(initialCameraModelsPath))
                return;

            // The folder is deleted only after the import completes. If the import throws, the
            // folder stays, and the next call tries again.
            await _repository.ImportFromDirectoryPath(initialCameraModelsPath).ConfigureAwait(false);
            // The recursive delete removes every file and subfolder inside the folder.
            Directory.Delete(initialCameraModelsPath, true);
            Log.Info("CameraModelRepository has been initialized. Camera models from installation directory have been deleted.");
        }

        private static readonly ILogger Log = LogManager.GetLogger(typeof(InitializeCameraModelRepositoryHandler));
    }
}
