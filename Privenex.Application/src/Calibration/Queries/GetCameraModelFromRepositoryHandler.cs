/*
 * Resolves one camera's CameraModel from a stored 2D calibration, a stored 3D calibration or the
 * camera-model database, as chosen by the request's Source. Each source has its own LoadFrom
 * overload, picked by the repository type passed in. The calibration-based overloads search the
 * loaded calibration for the requested camera id and throw ArgumentException when it is absent.
 * The database overload relabels a stored model with that id. The chosen model is wrapped in a
 * ComputedCameraModel and returned as a completed task.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Stereo3D;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    public class GetCameraModelFromRepositoryHandler : IQueueableRequestHandler<GetCameraModelFromRepository, IComputedCameraModel>
    {
        private readonly IRepository<Calibration3D> _calibrationRepository3D;
        private readonly IRepository<Calibration2D> _calibrationRepository2D;
        private readonly IRepository<CameraModelEntity> _cameraModelRepository;

        public GetCameraModelFromRepositoryHandler(IRepository<Calibration3D> calibrationRepository3D,
            IRepository<Calibration2D> calibrationRepository2D,
            IRepository<CameraModelEntity> cameraModelRepository)
        {
            _calibrationRepository3D = calibrationRepository3D ?? throw new ArgumentNullException(nameof(calibrationRepository3D));
            _calibrationRepository2D = calibrationRepository2D ?? throw new ArgumentNullException(nameof(calibrationRepository2D));
            _cameraModelRepository = cameraModelRepository ?? throw new ArgumentNullException(nameof(cameraModelRepository));
        }

        public Task<IComputedCameraModel> Handle(GetCameraModelFromRepository request, CancellationToken cancellationToken)
        {
            // Any Source value outside the three listed cases throws ArgumentOutOfRangeException;
            // ModelOrCalibrationName is read as a calibration name for the first two cases and as
            // a model name for the database.
            CameraModel model = request.Source switch
            {
                CameraModelSourceDto.Calibration2D => LoadFrom(_calibrationRepository2D, request.ModelOrCalibrationName, request.CameraId),
                CameraModelSourceDto.Calibration3D => LoadFrom(_calibrationRepository3D, request.ModelOrCalibrationName, request.CameraId),
                CameraModelSourceDto.CameraModelDatabase => LoadFrom(_cameraModelRepository, request.ModelOrCalibrationName, request.CameraId),
                _ => throw new ArgumentOutOfRangeException(),
            };
            return Task.FromResult<IComputedCameraModel>(new ComputedCameraModel(model));
        }

        private static CameraModel LoadFrom(IRepository<Calibration3D> repository, string calibrationName, string cameraId)
        {
            // Takes the first stereo pair in which either camera has the requested id, so a camera
            // used in several pairs yields its model from the first such pair.
            StereoCalibration? stereoCalibration = repository.Load(calibrationName).StereoCalibrations.FirstOrDefault(o => cameraId == o.CameraModel0.CameraId || cameraId == o.CameraModel1.CameraId);
            if (stereoCalibration == null)
            {
                throw new ArgumentException($"Requested camera '{cameraId}' is not used in '{calibrationName}' 3D calibration.");
            }
            // If both sides of the pair carried the requested id, CameraModel0 would be the one
            // returned.
            return cameraId == stereoCalibration.CameraModel0.CameraId ? stereoCalibration.CameraModel0 : stereoCalibration.CameraModel1;
        }
        
        private static CameraModel LoadFrom(IRepository<Calibration2D> repository, string calibrationName, string cameraId)
        {
            CameraModel? model = repository.Load(calibrationName).GetCameraModels().FirstOrDefault(o => cameraId == o.CameraId);
            if (model == null)
            {
                throw new ArgumentException($"Requested camera '{cameraId}' is not used in '{calibrationName}' 2D calibration.");
            }
            return model;
        }

        /// <summary>
        /// Builds a new CameraModel instead of returning the stored one. It keeps the stored camera
        /// model name, full image size, matrix and distortions, but puts cameraId into the camera
        /// info. For example, a model loaded for camera id 'cam2' comes back carrying 'cam2'
        /// whatever id it was saved with.
        /// </summary>
        private static CameraModel LoadFrom(IRepository<CameraModelEntity> repository, string cameraModelName, string cameraId)
        {
            var model = repository.Load(cameraModelName).CameraModel;
            return new CameraModel(new CameraModelInfo(new CameraInfo(cameraId, model.Info.Camera.CameraModelName) { FullResolutionPx = model.FullImageSizePx }),
                model.Matrix, model.Distortions);
        }
    }
}
