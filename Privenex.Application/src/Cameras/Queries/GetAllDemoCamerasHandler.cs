/*
 * Loads every stored demo camera and maps each one to a DTO. The repository first yields the ids,
 * then each camera is loaded by id. A camera that fails to load or map is logged and skipped, so
 * one broken entry does not fail the whole request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using CameraLibrary.Common.Devices;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Cameras.Queries;

public class GetAllDemoCamerasHandler : IQueueableRequestHandler<GetAllDemoCameras, System.Collections.Generic.List<DemoCameraDto>>
{
    private readonly IRepository<DemoCamera> _demoCameraRepository;
    private static readonly ILogger Log = LogManager.GetLogger(typeof(GetAllDemoCamerasHandler));

    public GetAllDemoCamerasHandler(IRepository<DemoCamera> demoCameraRepository)
    {
        _demoCameraRepository = demoCameraRepository ?? throw new ArgumentNullException(nameof(demoCameraRepository));
    }
    public Task<System.Collections.Generic.List<DemoCameraDto>> Handle(GetAllDemoCameras request, CancellationToken cancellationToken)
    {
        var demoCameraIds = _demoCameraRepository.FindAll();

        var loadedDemoCameras = new System.Collections.Generic.List<DemoCameraDto>();

        foreach (var demoCameraId in demoCameraIds)
        {
            // The try covers both loading and mapping, so an unknown play style also only drops
            // this one camera.
            try
            {
                var demoCamera = _demoCameraRepository.Load(demoCameraId);

                var demoCameraDto = new DemoCameraDto
                {
                    UniqueCameraId = demoCamera.Id,
                    ImageFileMask = demoCamera.ImageFileMask,
                    ImageFolder = demoCamera.ImageFolder,
                    PlayStyle = PlayStyleDomainToDto(demoCamera.PlayStyle),
                    CachedImageCount = demoCamera.CachedImageCount
                };

                loadedDemoCameras.Add(demoCameraDto);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to load demo camera {demoCameraId}.", ex);
            }
        }

        // The list is empty when no demo camera is stored or none of them could be loaded.
        return Task.FromResult(loadedDemoCameras);
    }

    /// <summary>
    /// Loop becomes ThereAndSkip and BackAndForth becomes ThereAndBackAgain; any other value
    /// throws, and the loop in Handle catches that and logs it.
    /// </summary>
    private static CameraImagesPlayStyleDto PlayStyleDomainToDto(CameraImagesPlayStyle playStyle)
    {
        return playStyle switch
        {
            CameraImagesPlayStyle.Loop => CameraImagesPlayStyleDto.ThereAndSkip,
            CameraImagesPlayStyle.BackAndForth => CameraImagesPlayStyleDto.ThereAndBackAgain,
            _ => throw new ArgumentOutOfRangeException(nameof(playStyle), playStyle, null)
        };
    }
}
