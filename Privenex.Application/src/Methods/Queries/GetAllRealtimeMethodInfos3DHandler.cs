/*
 * Gives the 3D form of the realtime method info listing. It hands the 3D realtime and offline
 * method repositories, plus the device locators, domain app and login service, to the base class.
 * The base's GetAllMethodInfos produces the FileInfoDto list. This class adds only the calibration
 * timestamp lookup, which reads the last write time from the Calibration3D repository.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using Privenex.Services.Accounts;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries;

public class GetAllRealtimeMethodInfos3DHandler : GetAllRealtimeMethodInfosHandlerBase, IQueueableRequestHandler<GetAllRealtimeMethodInfos3D, List<FileInfoDto>>
{
    private readonly IRepository<Calibration3D> _calibrationRepository;
    
    public GetAllRealtimeMethodInfos3DHandler(InputDeviceLocator inputDeviceLocator, OutputDeviceLocator outputDeviceLocator, IDomainApp domainApp, ILoginService loginService, IRealtimeMethod3dRepository methodRepository, IOfflineMethod3dRepository offlineMethodRepository, IRepository<Calibration3D> calibrationRepository) : 
        base(inputDeviceLocator, outputDeviceLocator, domainApp, loginService, methodRepository, offlineMethodRepository)
    {
        // The calibration repository is rejected if null, because the override below depends on
        // it.
        _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
    }

    public async Task<List<FileInfoDto>> Handle(GetAllRealtimeMethodInfos3D request, CancellationToken cancellationToken)
    {
        // ConfigureAwait(false) lets the continuation run without returning to the captured
        // synchronization context.
        return await GetAllMethodInfos(request, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Overrides the base hook. It returns the last write time that the 3D calibration repository
    /// stores for the named calibration.
    /// </summary>
    protected override DateTime GetCalibrationModificationTime(string calibrationName)
    {
        return _calibrationRepository.GetEntityLastWriteTime(calibrationName);
    }
}
