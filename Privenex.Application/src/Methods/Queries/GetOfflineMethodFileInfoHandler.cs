using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Repositories;
using Privenex.Domain.Repositories.Services;
using Privenex.Domain.Utilities;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// Handler for <see cref="GetOfflineMethodFileInfo"/>
    /// </summary>
    /// <remarks>
    /// Note for the future devs: the methods' architecture is complicated and unnecessarily split
    /// between repositories etc. This must be simplified and unified once.
    /// </remarks>
    public class GetOfflineMethodFileInfoHandler : IQueueableRequestHandler<GetOfflineMethodFileInfo, OfflineMethodFileInfoDto>
    {
        private readonly IFolderSizeCache _folderSizeCache;
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly ILegacyRecordsMigrationService _migrationService;

        public GetOfflineMethodFileInfoHandler(
            IFolderSizeCache folderSizeCache,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            ILegacyRecordsMigrationService migrationService)
        {
            _folderSizeCache = folderSizeCache;
            _realtimeMethod2dRepository = realtimeMethod2dRepository;
            _realtimeMethod3dRepository = realtimeMethod3dRepository;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
            _migrationService = migrationService;
        }

        /// <summary>
        /// Is3D picks both repositories, so a 2D id looked up with Is3D set is reported as not
        /// found.
        /// </summary>
        public Task<OfflineMethodFileInfoDto> Handle(GetOfflineMethodFileInfo request, CancellationToken cancellationToken)
        {
            var offlineMethodRepository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var realtimeMethodRepository = request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;

            FileInfoDto[] records = Array.Empty<FileInfoDto>();

            // first find the correct offline method repository (offline 2D or 3D), i.e. find the correct
            // folder (Offline Methods 2D or 3D)
            var recordRepository = offlineMethodRepository.CreateRecordRepository(request.MethodId);

            // than decide which realtime repository is appropriate (important if an offline-only method is opened)
            if (offlineMethodRepository.Contains(request.MethodId))
            {
                // an offline method is opened, i.e. we can fetch its records regardless of the realtime methods
                records = GetAllPostProcessableMethodInfosHandler.GetRecordInfoDtos(
                    realtimeMethodRepository, recordRepository, _folderSizeCache, request.QueryRecordSizes);
            }
            else if (!realtimeMethodRepository.Contains(request.MethodId))
            {
                // the method is neither an offline nor a realtime method
                // => logic error; we should not even get here
                throw new InvalidOperationException("Logic error - the requested method cannot be found.");
            }

            // Legacy entries are appended after the regular records and do not count toward
            // TotalRecordSizeMb.
            var legacyRecords = request.IncludeLegacyRecords
                ? GetAllPostProcessableMethodInfosHandler.GetLegacyRecordInfoDtos(_migrationService, recordRepository)
                : Array.Empty<LegacyMethodRecordInfoDto>();

            var methodFolder = offlineMethodRepository.GetMethodDataFolder(request.MethodId);

            // Only the regular records are summed. When the method exists only as realtime,
            // records is empty and the total comes from an empty array.
            var totalSize = GetAllPostProcessableMethodInfosHandler.GetTotalRecordSizeMb(records);
            // Path.GetFileName takes only the last path segment of the latest record folder.
            var latestRecordName = Path.GetFileName(recordRepository.GetLatestRecordFolder(false));

            var result = new OfflineMethodFileInfoDto(request.MethodId, methodFolder)
            {
                TotalRecordSizeMb = totalSize,
                LatestRecordName = latestRecordName
            };

            // Order matters to consumers: regular records first, then legacy ones.
            result.Records.AddRange(records);
            result.Records.AddRange(legacyRecords);


            return Task.FromResult(result);
        }
    }
}
