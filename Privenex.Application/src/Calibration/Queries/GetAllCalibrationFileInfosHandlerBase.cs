/*
 * Lists file information for every stored calibration of one type, sorted by name. A worker thread
 * loads the calibrations in parallel, skips those used only by offline methods, and turns each
 * into a file info DTO through one shared CalibrationInfoAssembler, adding it to a list guarded by
 * a lock. A calibration that fails to load or convert becomes an error entry when the request asks
 * for invalid ones and is dropped otherwise. Subclasses supply the calibration type and call the
 * protected Handle.
 */
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ICalibration = Privenex.Domain.Calibrations.ICalibration;
using IDomainApp = Privenex.Domain.Common.IDomainApp;

namespace Privenex.Application.Calibration.Queries
{
    public abstract class GetAllCalibrationFileInfosHandlerBase<T> where T : class, ICalibration
    {
        private readonly IRepository<T> _calibrationRepository;
        private readonly IRealtimeMethodRepository _realtimeMethodRepository;
        private readonly IOfflineMethodRepository _offlineMethodRepository;
        private readonly IMethodsReferencingCalibrationCache _methodsReferencingCalibrationCache;
        private readonly IDomainApp _domainApp;

        protected GetAllCalibrationFileInfosHandlerBase(IRepository<T> calibrationRepository,
            IRealtimeMethodRepository realtimeMethodRepository, IOfflineMethodRepository offlineMethodRepository, 
            IMethodsReferencingCalibrationCache methodsReferencingCalibrationCache, IDomainApp domainApp)
        {
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
            _realtimeMethodRepository = realtimeMethodRepository ?? throw new ArgumentNullException(nameof(realtimeMethodRepository));
            _offlineMethodRepository = offlineMethodRepository ?? throw new ArgumentNullException(nameof(offlineMethodRepository));
            _methodsReferencingCalibrationCache = methodsReferencingCalibrationCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibrationCache));
            _domainApp = domainApp ?? throw new ArgumentNullException(nameof(domainApp));
        }

        protected async Task<List<FileInfoDto>> Handle(GetAllCalibrationFileInfosBase request, CancellationToken cancellationToken)
        {
            //already provide the IDs which are file name without extension
            return (await Task.Run(() => CreateCalibrationInfos(request), cancellationToken).ConfigureAwait(false))
                .OrderBy(cal => cal.Name)
                .ToList();
        }

        private List<FileInfoDto> CreateCalibrationInfos(GetAllCalibrationFileInfosBase request)
        {
            //super fast using multi threading and skipping all calibrations which are used only in offline methods

            var fileInfoDtos = new List<FileInfoDto>();

            // Without QueryCameraStatus an empty list is used, so no product names are filled into
            // the camera entries.
            IReadOnlyCollection<Domain.Cameras.CameraDevice> availableCameras = request.QueryCameraStatus
                ? _domainApp.AvailableCameras
                : new List<Domain.Cameras.CameraDevice>();

            // One assembler serves every iteration; after construction its instance methods only
            // read its camera list.
            var assembler = new CalibrationInfoAssembler(availableCameras);

            System.Threading.Tasks.Parallel.ForEach(_calibrationRepository.FindAll(), name =>
            {
                try
                {
                    // A name found in neither method repository is still listed; only names found
                    // in offline methods and absent from realtime ones are skipped.
                    if (!_realtimeMethodRepository.Contains(name) && _offlineMethodRepository.Contains(name))
                        return;

                    var calibration = _calibrationRepository.Load(name);
                    var path = _calibrationRepository.GetEntityFilePath(name);
                    var modificationTime = _calibrationRepository.GetEntityLastWriteTime(name);

                    var calibrationInfo = calibration.GetCalibrationInfo();
                    // QueryMethodNamesReferencingCalibrations selects the cache's Get call,
                    // otherwise TryGet is used; either result goes into the DTO unchanged.
                    var methodsReferencing = request.QueryMethodNamesReferencingCalibrations
                        ? _methodsReferencingCalibrationCache.GetMethodNamesReferencingCalibration(name)
                        : _methodsReferencingCalibrationCache.TryGetMethodNamesReferencingCalibration(name);

                    var result = assembler.CalibrationInfoToFileInfoDto(name, path, modificationTime,
                        calibrationInfo, methodsReferencing);

                    // The lock is needed because List<T>.Add does not support concurrent callers
                    // from the parallel loop.
                    lock (fileInfoDtos)
                        fileInfoDtos.Add(result);
                }
                catch (System.Exception ex)
                {
                    // When IncludeInvalid is false the exception is swallowed and the calibration
                    // is simply absent from the result.
                    if (request.IncludeInvalid)
                    {
                        // The inner message is preferred when present, so a wrapping exception
                        // reports its cause; the error entry's path is left empty.
                        var msg = ex.InnerException?.Message ?? ex.Message;
                        var errorInfo = new ErrorFileInfoDto(name, "", msg);

                        lock (fileInfoDtos)
                            fileInfoDtos.Add(errorInfo);
                    }
                }
            });

            return fileInfoDtos;
        }
    }
}
