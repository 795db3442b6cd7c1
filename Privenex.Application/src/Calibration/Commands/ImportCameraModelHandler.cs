/*
 * Imports a camera model file into the camera model repository and reports the outcome as a result
 * value instead of throwing. The file name without its extension is the name checked for clashes.
 * Only files whose extension equals the app's camera model extension are deserialized and saved.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Domain.Repositories.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    public class ImportCameraModelHandler : IQueueableRequestHandler<ImportCameraModel, ImportCameraModelResultDto>
    {
        private readonly IAppFilePaths _appFilePaths;
        private readonly IRepository<CameraModelEntity> _repository;
        private readonly ICameraModelSerializationService _modelSerializer;

        public ImportCameraModelHandler(IAppFilePaths appFilePaths, IRepository<CameraModelEntity> repository, ICameraModelSerializationService modelSerializer)
        {
            _appFilePaths = appFilePaths;
            _repository = repository;
            _modelSerializer = modelSerializer;
        }

        public Task<ImportCameraModelResultDto> Handle(ImportCameraModel request, CancellationToken cancellationToken)
        {
            // For example, a path ending in "left.cam" gives the name "left". Its extension "cam"
            // has the dot stripped before it is compared with the configured extension.
            string name = Path.GetFileNameWithoutExtension(request.FilePath);
            string extension = Path.GetExtension(request.FilePath).Replace(".", "");

            // The name clash is checked before the extension. An existing name therefore yields
            // NameAlreadyExists even for an unsupported file.
            if (_repository.Contains(name))
            {
                return Task.FromResult(ImportCameraModelResultDto.NameAlreadyExists);
            }

            CameraModelEntity model;
            // String equality here is ordinal and case-sensitive, so "CAM" does not match "cam".
            if (extension == _appFilePaths.CameraModelFileExtension)
            {
                model = _modelSerializer.FromFile(request.FilePath);
            }
            else
            {
                return Task.FromResult(ImportCameraModelResultDto.NotSupportedFile);
            }

            // The name derived from the file path is used only for the clash check; what is saved
            // is the deserialized model.
            _repository.Save(model);
            return Task.FromResult(ImportCameraModelResultDto.Ok);
        }
    }
}
