using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using IOfflineMethodRepository = Privenex.Domain.Repositories.IOfflineMethodRepository;
using IRealtimeMethodRepository = Privenex.Domain.Repositories.IRealtimeMethodRepository;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// Handler for <see cref="GetBriefMethodFileInfo"/>
    /// </summary>
    /// <remarks>
    /// Note for the future devs: the methods' architecture is complicated and unnecessarily split
    /// between repositories etc. This must be simplified and unified once.
    /// </remarks>
    public class GetBriefMethodFileInfoHandler : IQueueableRequestHandler<GetBriefMethodFileInfo, MethodFileInfoDto>
    {
        private readonly IDomainApp _app;
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly IRepository<Calibration2D> _calibration2dRepository;
        private readonly IRepository<Calibration3D> _calibration3dRepository;

        public GetBriefMethodFileInfoHandler(
            IDomainApp app,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IRepository<Calibration2D> calibration2dRepository,
            IRepository<Calibration3D> calibration3dRepository)
        {
            _app = app;
            _realtimeMethod2dRepository = realtimeMethod2dRepository;
            _realtimeMethod3dRepository = realtimeMethod3dRepository;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
            _calibration2dRepository = calibration2dRepository;
            _calibration3dRepository = calibration3dRepository;
        }

        /// <summary>
        /// Loads the method from a record or from the realtime repository, unless the same one is
        /// already open. In that case the open instance is reused so its in-memory state is
        /// reported.
        /// </summary>
        public Task<MethodFileInfoDto> Handle(GetBriefMethodFileInfo request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var offlineMethodRepository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var realtimeMethodRepository = request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;

            // first finds the correct offline method repository (offline 2D or 3D), i.e. find the correct folder
            // (Offline Methods 2D or 3D folder)
            var recordRepository = offlineMethodRepository.CreateRecordRepository(request.MethodId);

            // then decide if the method is, or is not a realtime method (it does not have records in the latter case)
            bool isRealtimeMethod = !realtimeMethodRepository.Contains(request.MethodId);

            // retrieve the method itself regardless of its type (will exist in one of the repositories)
            Method method;
            // A non-null RecordName selects the record path both for loading the method and for
            // the file path below.
            if (request.RecordName != null)
            {
                // we specified to open a specific record!
                // But if we already have the appropriate method opened, we keep the state instead
                if (_app.Method is OfflineMethod
                    && request.TryGetOfflineMethodIdentity(_app, out var currentlyOpenedOfflineMethod)
                    && currentlyOpenedOfflineMethod.RecordName == request.RecordName)
                {
                    method = currentlyOpenedOfflineMethod;
                }
                else
                {
                    method = recordRepository.LoadAsReadOnly(request.RecordName);
                }
            }
            else
            {
                // similar here, but there's only one (current) realtime method at a time
                method = _app.Method is RealtimeMethod
                    && request.TryGetRealtimeMethodIdentity(_app, out var currentlyOpenedRealtimeMethod)
                    ? currentlyOpenedRealtimeMethod
                    : realtimeMethodRepository.Load(request.MethodId);
            }

            // get the method file path -> of the record or of the realtime method
            string methodFilePath = request.RecordName != null
                ? recordRepository.GetEntityFilePath(request.RecordName)
                : realtimeMethodRepository.GetEntityFilePath(request.MethodId);

            // get the corresponding calibration write time
            DateTime calibrationLastWriteTime = request.Is3D
                ? _calibration3dRepository.GetEntityLastWriteTime(method.MethodConfig.CalibrationName)
                : _calibration2dRepository.GetEntityLastWriteTime(method.MethodConfig.CalibrationName);

            var resultDto = MethodFileInfoAssembler.MethodToFileInfoDto(method, methodFilePath, calibrationLastWriteTime, isRealtimeMethod);

            return Task.FromResult(resultDto);
        }
    }
}
