/*
 * Describes the open camera group by the ids of its cameras and whether it can record at high
 * speed. It fails with InvalidOperationException when no group is open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using GalriNor.Types.Utilities;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries;

public class GetCameraGroupInfoHandler : IQueueableRequestHandler<GetCameraGroupInfo, CameraGroupInfoDto>
{
    private readonly IDomainApp _app;

    public GetCameraGroupInfoHandler(IDomainApp app)
    {
        _app = app;
    }

    public Task<CameraGroupInfoDto> Handle(GetCameraGroupInfo request, CancellationToken cancellationToken)
    {
        if (_app.CameraManager == null)
            throw new InvalidOperationException("Camera group must be open");

        // The ids keep the order of the manager's Cameras collection, so a position in the array
        // matches the manager's camera order.
        return Task.FromResult(new CameraGroupInfoDto(
            _app.CameraManager.Cameras.ConvertAllToArray<CameraDevice, string>(o => o.Id))
        {
            HasHighSpeedCapability = _app.CameraManager.HasHighSpeedRecordingCapability
        });
    }
}
