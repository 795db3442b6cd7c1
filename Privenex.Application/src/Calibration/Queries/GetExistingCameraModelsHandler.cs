/*
 * Finds, for each requested camera, every stored camera model it could reuse. It searches three
 * stores: the camera model database, the 2D calibrations and the 3D calibrations. Every entity of
 * each store is loaded in parallel once per request, and the same arrays are then searched for
 * every camera. A model counts as a match when its focal length is calibrated and its model name
 * matches. Models from calibrations must also carry the same camera id. Entities that fail to load
 * end up as null slots, which the search methods skip.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Intrinsics;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    /// <summary>
    /// Handler for the GetExistingCameraModels request.
    /// </summary>
    public class GetExistingCameraModelsHandler : IQueueableRequestHandler<GetExistingCameraModels, IList<CameraModelDto>[]>
    {
        private readonly IRepository<CameraModelEntity> _cameraModelRepository;
        private readonly IRepository<Calibration2D> _calibration2dRepository;
        private readonly IRepository<Calibration3D> _calibration3dRepository;

        /// <summary>
        /// Constructor.
        /// </summary>
        public GetExistingCameraModelsHandler(IRepository<CameraModelEntity> cameraModelRepository,
                                              IRepository<Calibration2D> calibration2dRepository,
                                              IRepository<Calibration3D> calibration3dRepository)
        {
            _cameraModelRepository = cameraModelRepository;
            _calibration2dRepository = calibration2dRepository;
            _calibration3dRepository = calibration3dRepository;
        }

        public Task<IList<CameraModelDto>[]> Handle(GetExistingCameraModels request, CancellationToken cancellationToken)
        {
            // load entities
            var entities = GetAllEntities(_cameraModelRepository).ToArray();
            // All three stores are loaded up front and materialized, so the per-camera searches
            // below reuse the loaded data instead of reading the repositories again.
            var calibrations2d = GetAllEntities(_calibration2dRepository).ToArray();
            var calibrations3d = GetAllEntities(_calibration3dRepository).ToArray();

            // The result array is aligned with request.Cameras: slot i holds the matches for
            // camera i, and an empty camera list gives an empty array.
            var camera2DModels = new IList<CameraModelDto>[request.Cameras.Count];
            for (int i = 0; i < request.Cameras.Count; i++)
            {
                var cameraInfo = request.Cameras[i];
                // Item1 is passed as the camera id and Item2 as the camera model name.
                camera2DModels[i] = GetAssociatedCameraModels(cameraInfo.Item1, cameraInfo.Item2, entities,
                                                             calibrations2d, calibrations3d);
            }
            
            return Task.FromResult(camera2DModels);
        }

        /// <summary>
        /// Collects the matches for one camera from all three sources into one list.
        /// </summary>
        private static List<CameraModelDto> GetAssociatedCameraModels(string cameraId, string cameraModelName,
                                                                      IEnumerable<CameraModelEntity> cameraModelEntities,
                                                                      IEnumerable<Calibration2D> calibrations2d,
                                                                      IEnumerable<Calibration3D> calibrations3d)
        {
            var associatedCameraModelEntities = GetAssociatedCameraModels(cameraModelName, cameraModelEntities);
            var associatedCal2DModelEntities = GetAssociatedCameraModels(cameraId, cameraModelName, calibrations2d);
            var associatedCal3DModelEntities = GetAssociatedCameraModels(cameraId, cameraModelName, calibrations3d);
            
            var totalCameraModels = new List<CameraModelDto>();
            // The order of these AddRange calls sets the order of the result: database entries
            // first, then 3D calibrations, then 2D calibrations. Each lazy search runs only when
            // its AddRange enumerates it.
            totalCameraModels.AddRange(associatedCameraModelEntities);
            totalCameraModels.AddRange(associatedCal3DModelEntities);
            totalCameraModels.AddRange(associatedCal2DModelEntities);
            return totalCameraModels;
        }

        /// <summary>
        /// Searches the camera model database by model name only, because database entries are not
        /// tied to a camera id.
        /// </summary>
        private static IEnumerable<CameraModelDto> GetAssociatedCameraModels(string cameraModelName, IEnumerable<CameraModelEntity> cameraModelEntities)
        {
            foreach (CameraModelEntity entity in cameraModelEntities)
            {
                // A null slot is an entity that GetAllEntities could not load.
                if (entity == null)
                {
                    continue;
                }
                var galriNorModel = entity.CameraModel;
                if (galriNorModel.FocalLengthCalibrated && galriNorModel.CameraModelName == cameraModelName)
                {
                    // The DTO is keyed by the entity's id and records the full image size and that
                    // the model came from the database.
                    yield return new CameraModelDto(entity.Id) { Resolution = galriNorModel.FullImageSizePx, Source = CameraModelSourceDto.CameraModelDatabase };
                }
            }
        }

        /// <summary>
        /// Takes both 2D and 3D calibrations through their common base type and yields one DTO for
        /// each matching camera model inside a calibration.
        /// </summary>
        private static IEnumerable<CameraModelDto> GetAssociatedCameraModels(string cameraId, string cameraModelName,
                                                     IEnumerable<CalibrationBase> calibrations)
        {
            foreach (CalibrationBase calibration in calibrations)
            {
                if (calibration == null)
                {
                    continue;
                }
                // One calibration can hold models for several cameras, so each model is checked
                // against both the camera id and the model name.
                foreach (ICameraModelExt extCamModel in calibration.GetCameraModels())
                {
                    if (extCamModel.FocalLengthCalibrated && extCamModel.CameraId == cameraId && extCamModel.CameraModelName == cameraModelName)
                    {
                        // The source is chosen by runtime type. Anything that is not a
                        // Calibration2D is labelled Calibration3D. The DTO carries the
                        // calibration's id, not an id of the camera model.
                        yield return new CameraModelDto(calibration.Id) { Resolution = extCamModel.FullImageSizePx, Source = calibration is Calibration2D ? CameraModelSourceDto.Calibration2D : CameraModelSourceDto.Calibration3D};
                    }
                }
            }
        }

        /// <summary>
        /// Gets all entities of a given type using the specified repository.
        /// </summary>
        private static IEnumerable<T> GetAllEntities<T>(IRepository<T> repository) where T : class, ISerializableEntity
        {
            // FindAll supplies the names, and each is then loaded by name.
            string[] entityNames = repository.FindAll().ToArray();
            T[] entities = new T[entityNames.Length];
            // Each iteration writes only its own slot of the array, so the parallel loads need no
            // locking.
            Parallel.For(0, entityNames.Length, i => // use parallel bc deserialization seems to be much faster
            {
                string name = entityNames[i];
                try
                {
                    // If this load throws, the slot keeps its default null. The caller's null
                    // checks rely on that.
                    entities[i] = repository.Load(name);
                }
                catch
                {
                    // deserialization of corrupted / old files might fail, so catch here
                }
            });
            // The array keeps the order of FindAll and the same length, null slots included.
            return entities;
        }
    }
}
