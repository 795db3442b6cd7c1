/*
 * Lists, for each camera in the request, the stored camera models whose full image size equals
 * that camera's maximum resolution, ranked by how closely they match. All models are loaded once
 * in parallel and shared across cameras, and the result array holds one list per camera at the
 * same index as in request.Cameras. A model whose CameraId matches is ranked MatchingId; otherwise
 * a matching model name gives MatchingModelName; otherwise it is MatchingResolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Intrinsics;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries {
  public class GetApplicableCameraModelsHandler : IQueueableRequestHandler<GetApplicableCameraModels, IList<CameraModelDto>[]>
  {
    private readonly IRepository<CameraModelEntity> _cameraModelRepository;

    public GetApplicableCameraModelsHandler(IRepository<CameraModelEntity> cameraModelRepository)
    {
      _cameraModelRepository = cameraModelRepository;
    }

    public Task<IList<CameraModelDto>[]> Handle(GetApplicableCameraModels request, CancellationToken cancellationToken)
    {

      // Materialised once, so the lazy Where and Select in GetAllCameraModelEntities run a single
      // time rather than once per camera.
      var cameraModels = GetAllCameraModelEntities(_cameraModelRepository).ToArray();

      var result = new IList<CameraModelDto>[request.Cameras.Count];
      for (int i = 0; i < request.Cameras.Count; i++)
      {
        var camera = request.Cameras[i];
        result[i] = FilterApplicableCameraModels(camera, cameraModels);
      }
      return Task.FromResult(result);
    }

    private static IEnumerable<(CameraModelEntity, DateTime)> GetAllCameraModelEntities(IRepository<CameraModelEntity> repository)
    {
      var entityNames = repository.FindAll().ToArray();
      var entities = new (CameraModelEntity, DateTime)?[entityNames.Length];
      Parallel.For(0, entityNames.Length, i =>
      {
        var entityName = entityNames[i];
        try
        {
          var entity = repository.Load(entityName);
          var lastWriteTime = repository.GetEntityLastWriteTime(entityName);
          // Each result goes to its own slot, so the parallel writes need no lock and repository
          // order is kept; a failed load leaves the slot null and that model is dropped without
          // notice.
          entities[i] = (entity, lastWriteTime);
        }
        catch
        {
          // ignore
        }
      });
      return entities.Where(item => item != null).Select(item => item.Value);
    }


    private static List<CameraModelDto> FilterApplicableCameraModels(ICameraDescription cameraDescription, IEnumerable<(CameraModelEntity, DateTime)> cameraModelEntities)
    {
      var filteredModels = new List<CameraModelDto>();
      foreach (var (entity, lastWriteTime) in cameraModelEntities)
      {
        var model = entity.CameraModel;
        // Resolution is a hard filter: a model with any other image size is never offered, even
        // when its id matches.
        if (model.FullImageSizePx != cameraDescription.MaxResolution)
          continue;

        var priority = model.CameraId == cameraDescription.Id ? CameraModelPriorityDto.MatchingId
          : model.Info.Camera.CameraModelName == cameraDescription.ModelName ? CameraModelPriorityDto.MatchingModelName
          : CameraModelPriorityDto.MatchingResolution;
        var dto = new CameraModelDto(entity.Id)
        {
          Priority = priority,
          Source = CameraModelSourceDto.CameraModelDatabase,
          LastWriteTime = lastWriteTime
        };
        filteredModels.Add(dto);
      }

      // sort by priority descending
      filteredModels = filteredModels.OrderByDescending(item => item.Priority).ToList();

      // Ties in priority keep their load order because OrderByDescending is a stable sort.
      return filteredModels;
    }
  }
}
