/*
 * Finds the newest record folder of a method and describes it as a FileInfoDto. The request's Is3D
 * flag picks the 2D or 3D pair of offline and realtime repositories. The offline repository
 * creates a record repository for the method id, which supplies the latest folder path, legacy
 * records included. A record the repository contains is loaded and described in full with folder
 * sizes. A path listed among the legacy folders gets a plain legacy DTO, and anything else,
 * including no folder at all, gives null.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

using Privenex.Domain.Methods;
using Privenex.Domain.Utilities;
using Privenex.Domain.Repositories;
using Privenex.Application.Methods.Queries;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;

using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
   public class GetLatestRecordInfoHandler : IQueueableRequestHandler<GetLatestRecordInfo, FileInfoDto>
   {
      private readonly IFolderSizeCache _folderSizeCache;
      /// <summary>
      /// The four repository fields are typed by their shared base interfaces, so a single code
      /// path serves both 2D and 3D.
      /// </summary>
      private readonly IOfflineMethodRepository _offlineMethod2dRepository;
      private readonly IOfflineMethodRepository _offlineMethod3dRepository;
      private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
      private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;

      public GetLatestRecordInfoHandler(
              IFolderSizeCache folderSizeCache,
              IOfflineMethod2dRepository offlineMethod2dRepository,
              IOfflineMethod3dRepository offlineMethod3dRepository,
              IRealtimeMethod2dRepository realtimeMethod2dRepository,
              IRealtimeMethod3dRepository realtimeMethod3dRepository)
      {
         _folderSizeCache = folderSizeCache;
         _offlineMethod2dRepository = offlineMethod2dRepository;
         _offlineMethod3dRepository = offlineMethod3dRepository;
         _realtimeMethod2dRepository = realtimeMethod2dRepository;
         _realtimeMethod3dRepository = realtimeMethod3dRepository;
      }

      public Task<FileInfoDto> Handle(GetLatestRecordInfo request, CancellationToken cancellationToken)
      {
         var offlineRepository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
         var realtimeRepository = request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;

         IRecordRepository recordRepository = offlineRepository.CreateRecordRepository(request.MethodId);
         string recordPath = recordRepository.GetLatestRecordFolder(includeLegacyRecords: true);

         // A method with no record folders gives null instead of throwing.
         if (recordPath is null)
            return Task.FromResult<FileInfoDto>(null);

         // The folder's last path part serves as the record name for both lookups below.
         string recordName = Path.GetFileName(recordPath);

         // The current record repository is checked first. A folder that it contains is therefore
         // described as a full record even if it also appears among the legacy paths.
         if (recordRepository.Contains(recordName))
         {
            var method = recordRepository.Load(recordName);
            // Reuses the record info helper of GetAllPostProcessableMethodInfosHandler with
            // queryRecordSizes set, so folder sizes are fetched through the cache. The realtime
            // repository of the same dimension is passed along.
            var extendedInfo = GetAllPostProcessableMethodInfosHandler.GetRecordInfoDto(realtimeRepository, recordRepository, _folderSizeCache, method, queryRecordSizes: true);
            
            return Task.FromResult<FileInfoDto>(extendedInfo);
         }
         else if (recordRepository.FindAllLegacyRecordFolderPaths().Contains(recordPath))
         {
            // The legacy test compares the full path, not just the name, against every legacy
            // folder path.
            var legacyInfo = new LegacyMethodRecordInfoDto(recordName, recordPath);
            return Task.FromResult<FileInfoDto>(legacyInfo);
         }
         else
         {
            // Reached when the latest path matches neither a loadable record nor a legacy folder.
            return Task.FromResult<FileInfoDto>(null);
         }
      }
   }
}
