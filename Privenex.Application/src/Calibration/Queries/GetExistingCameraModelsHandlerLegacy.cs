/*
 * For each requested camera, given as an id and a model name, gathers camera model references from
 * three sources: the camera-model repository, 2D calibrations and 3D calibrations. All three
 * repositories are loaded fully and in parallel before any camera is processed, and the same
 * loaded arrays are matched against every camera. Repository models match on model name alone,
 * while models inside calibrations must match both id and model name. Each camera's list holds
 * repository entries first, then 3D-calibration entries, then 2D-calibration entries, and the
 * outer array follows the order of request.Cameras.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using MediatR;
using Privenex.Application.Requests.Calibration.Dtos;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries {
  public class GetExistingCameraModelsHandlerLegacy : IQueueableRequestHandler<GetExistingCameraModelsLegacy, IList<CameraModelDto>[]>
  {
    private readonly IRepository<CameraModelEntity> _cameraModelRepository;
    private readonly IRepository<Calibration2D> _calibration2dRepository;
    private readonly IRepository<Calibration3D> _calibration3dRepository;

    public GetExistingCameraModelsHandlerLegacy(
      IRepository<CameraModelEntity> cameraModelRepository,
      IRepository<Calibration2D> calibration2dRepository,
      IRepository<Calibration3D> calibration3dRepository)
    {
      _cameraModelRepository = cameraModelRepository;
      _calibration2dRepository = calibration2dRepository;
      _calibration3dRepository = calibration3dRepository;
    }

    public Task<IList<CameraModelDto>[]> Handle(GetExistingCameraModelsLegacy request, CancellationToken cancellationToken)
    {
      var cameraModelEntities = GetAllEntities(_cameraModelRepository).ToArray();
      var calibrations2d = GetAllEntities(_calibration2dRepository).ToArray();
      var calibrations3d = GetAllEntities(_calibration3dRepository).ToArray();
      var result = new IList<CameraModelDto>[request.Cameras.Count];
      for (int i = 0; i < request.Cameras.Count; i++)
      {
        (string id, string name) = request.Cameras[i];
        // The first tuple element is the camera id and the second the model name, matching the
        // parameter order of GetAssociatedCameraModels.
        result[i] = GetAssociatedCameraModels(id, name, cameraModelEntities, calibrations2d, calibrations3d);
      }

      return Task.FromResult(result);
    }

    private static List<CameraModelDto> GetAssociatedCameraModels(
      string cameraId, 
      string cameraModelName, 
      IEnumerable<CameraModelEntity> cameraModelEntities,
      IEnumerable<Calibration2D> calibrations2d,
      IEnumerable<Calibration3D> calibrations3d)
    {
      // The two-argument call binds to the CameraModelEntity overload; the three-argument calls
      // bind to the CalibrationBase overload, which takes either calibration array as
      // IEnumerable<CalibrationBase>.
      var repositoryDtos = GetAssociatedCameraModels(cameraModelName, cameraModelEntities);
      var calibration2dDtos = GetAssociatedCameraModels(cameraId, cameraModelName, calibrations2d);
      var calibration3dDtos = GetAssociatedCameraModels(cameraId, cameraModelName, calibrations3d);
      var dtos = new List<CameraModelDto>();
      // AddRange enumerates each lazy iterator at once, so the filtering happens here and in this
      // order.
      dtos.AddRange(repositoryDtos);
      dtos.AddRange(calibration3dDtos);
      dtos.AddRange(calibration2dDtos);
      return dtos;
    }

    private static IEnumerable<CameraModelDto> GetAssociatedCameraModels(string cameraModelName, IEnumerable<CameraModelEntity> cameraModelEntities)
    {
      foreach (var cameraModelEntity in cameraModelEntities)
      {
        // Null entries come from loads that failed in GetAllEntities.
        if (cameraModelEntity == null || cameraModelEntity.CameraModel.Info.Camera.CameraModelName != cameraModelName)
          continue;
        yield return new CameraModelDto(cameraModelEntity.Id)
        {
          Source = CameraModelSourceDto.CameraModelDatabase
        };
      }
    }

    private static IEnumerable<CameraModelDto> GetAssociatedCameraModels(
      string cameraId, 
      string cameraModelName, 
      IEnumerable<CalibrationBase> calibrations)
    {
      foreach (var calibration in calibrations)
      {
        if (calibration == null)
          continue;

        // One calibration can contribute several DTOs, all carrying the calibration's own Id, when
        // more than one of its camera models matches.
        foreach (var model in calibration.GetCameraModels())
        {
          if (model.CameraId != cameraId || model.Info.Camera.CameraModelName != cameraModelName)
            continue;

          // Any calibration that is not a Calibration2D is labelled as a 3D source.
          yield return new CameraModelDto(calibration.Id)
          {
            Source = calibration is Calibration2D ? CameraModelSourceDto.Calibration2D : CameraModelSourceDto.Calibration3D
          };
        }
      }
    }

    private static IEnumerable<T> GetAllEntities<T>(IRepository<T> repository) where T : class, ISerializableEntity
    {
      var entityNames = repository.FindAll().ToArray();
      var entities = new T[entityNames.Length];
      Parallel.For(0, entityNames.Length, i =>
      {
        var entityName = entityNames[i];
        try
        {
          // A failed load is swallowed and leaves the slot at its default null, so the returned
          // array keeps one slot per repository name.
          entities[i] = repository.Load(entityName);
        }
        catch
        {
          // ignore
        }
      });
      return entities;
    }

  }
}
