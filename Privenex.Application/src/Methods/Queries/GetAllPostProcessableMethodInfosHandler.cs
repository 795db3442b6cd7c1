/*
 * Builds the list of methods that have recorded data available for post-processing, using the 2D
 * or 3D repositories according to the request, and returns it sorted by name. Handle runs
 * CreateMethodList on a thread-pool task, which picks the matching realtime/offline repository
 * pair and passes it to CreateOfflineMethodList. That method makes two parallel passes: one over
 * every offline method, collecting its regular and legacy records, and one over realtime methods
 * absent from the offline repository, keeping only those that have legacy records. Both passes add
 * to one shared list under a lock, and a method that throws is logged and left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Domain.Repositories.Services;
using Privenex.Domain.Utilities;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Methods.Queries
{
    public class GetAllPostProcessableMethodInfosHandler : IQueueableRequestHandler<GetAllPostProcessableMethodInfos, List<OfflineMethodFileInfoDto>>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(GetAllPostProcessableMethodInfosHandler));

        private readonly IFolderSizeCache _folderSizeCache;
        /// <summary>
        /// Typed as the common IRealtimeMethodRepository so CreateMethodList can pick the 2D or 3D
        /// instance interchangeably; the constructor receives the dimension-specific interfaces and
        /// stores them here.
        /// </summary>
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly ILegacyRecordsMigrationService _migrationService;

        public GetAllPostProcessableMethodInfosHandler(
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

        public async Task<List<OfflineMethodFileInfoDto>> Handle(GetAllPostProcessableMethodInfos request, CancellationToken cancellationToken)
        {
            // The token is only handed to Task.Run, so it can stop the work before it starts but
            // is not checked once CreateMethodList is running. Sorting happens after the await
            // because the parallel passes add entries in no fixed order.
            return (await Task.Run(() => CreateMethodList(request.Is3D), cancellationToken).ConfigureAwait(false))
              .OrderBy(method => method.Name)
              .ToList();
        }

        private IList<OfflineMethodFileInfoDto> CreateMethodList(bool is3D)
        {
            // Both repositories follow the same flag, so realtime and offline lookups always refer
            // to the same dimension.
            var realtimeRepository = is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            var offlineRepository = is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;

            return CreateOfflineMethodList(realtimeRepository, offlineRepository, _folderSizeCache, _migrationService);
        }

        private static IList<OfflineMethodFileInfoDto> CreateOfflineMethodList(
            IRealtimeMethodRepository realtimeRepository,
            IOfflineMethodRepository offlineRepository,
            IFolderSizeCache folderSizeCache,
            ILegacyRecordsMigrationService migrationService)
        {
            // Shared by both parallel passes; List is not thread-safe, so every Add below is done
            // inside lock (offlineMethodList).
            var offlineMethodList = new List<OfflineMethodFileInfoDto>();

            // publish offline methods
            Parallel.ForEach(offlineRepository.FindAll(), methodName =>
            {
                // Each method is processed on its own; an exception anywhere in this block drops
                // only this method and the loop continues with the others.
                try
                {
                    var recordRepository = offlineRepository.CreateRecordRepository(methodName);

                    // Passing false makes GetRecordInfoDto use TryGetFolderSizeMb rather than
                    // GetFolderSizeMb for each record folder.
                    var recordInfoDtos = GetRecordInfoDtos(realtimeRepository, recordRepository, folderSizeCache, false);
                    var legacyRecordInfoDtos = GetLegacyRecordInfoDtos(migrationService, recordRepository);

                    // Only the regular record DTOs feed the total; the legacy DTOs from the line
                    // above are not counted. It is null whenever any regular record lacks a size.
                    var totalRecordWithLegacySize = GetTotalRecordSizeMb(recordInfoDtos);

                    var latestRecordPath = recordRepository.GetLatestRecordFolder(false);
                    // Keeps only the last path segment; a null path gives a null name.
                    var latestRecordName = Path.GetFileName(latestRecordPath);

                    var offlineMethodInfo = new OfflineMethodFileInfoDto(methodName, offlineRepository.GetMethodDataFolder(methodName))
                    {
                        TotalRecordSizeMb = totalRecordWithLegacySize,
                        LatestRecordName = latestRecordName,
                    };

                    // Regular records are listed first, legacy records after them.
                    offlineMethodInfo.Records.AddRange(recordInfoDtos);
                    offlineMethodInfo.Records.AddRange(legacyRecordInfoDtos);

                    lock (offlineMethodList)
                    {
                        offlineMethodList.Add(offlineMethodInfo);
                    }
                }
                catch (Exception e)
                {
                    // The method is omitted from the result entirely; the caller gets no
                    // indication beyond this log entry.
                    Log.Error($"Method '{methodName}' could not be loaded.", e);
                }
            });

            // publish legacy methods
            Parallel.ForEach(realtimeRepository.FindAll(), methodName =>
            {
                try
                {
                    // Methods already present in the offline repository were handled by the first
                    // pass, so skipping them here prevents duplicate entries.
                    if (offlineRepository.Contains(methodName))
                    {
                        return;
                    }

                    var recordRepository = offlineRepository.CreateRecordRepository(methodName);
                    // A realtime method with no record folder on disk has nothing to list.
                    if (!Directory.Exists(recordRepository.EntityFolder))
                    {
                        return;
                    }

                    var legacyRecordInfoDtos = GetLegacyRecordInfoDtos(migrationService, recordRepository);
                    // Only methods with at least one legacy record are published by this pass.
                    if (!legacyRecordInfoDtos.Any())
                    {
                        return;
                    }

                    // TotalRecordSizeMb and LatestRecordName are not set for these entries, so
                    // they keep the DTO's defaults.
                    var offlineMethodInfo = new OfflineMethodFileInfoDto(methodName, offlineRepository.GetMethodDataFolder(methodName));

                    offlineMethodInfo.Records.AddRange(legacyRecordInfoDtos);

                    lock (offlineMethodList)
                    {
                        offlineMethodList.Add(offlineMethodInfo);
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Method '{methodName}' could not be loaded.", e);
                }
            });

            return offlineMethodList;
        }

        /// <summary>
        /// Sums the sizes of the MethodRecordInfoDto entries; ErrorFileInfoDto entries and other
        /// types are dropped by OfType and do not affect the result. Example: sizes 1.5 and 2.0
        /// give 3.5; if one of them has no size, or there are no method records at all, the result
        /// is null.
        /// </summary>
        internal static float? GetTotalRecordSizeMb(FileInfoDto[] records)
        {
            var methodRecords = records.OfType<MethodRecordInfoDto>().ToArray();

            // If not all of the records have a size associated with them, then we do not know the total record size.
            if (methodRecords.Length == 0 || methodRecords.Any(record => !record.RecordSizeMb.HasValue))
            {
                return null;
            }

            return methodRecords.Sum(record => record.RecordSizeMb);
        }

        internal static FileInfoDto[] GetRecordInfoDtos(IRealtimeMethodRepository realtimeRepository, IRecordRepository recordRepository, IFolderSizeCache folderSizeCache, bool queryRecordSizes)
        {
            // Produces one entry per record name, at the same index. Records are loaded one after
            // another on the calling thread.
            var recordNames = recordRepository.FindAll().ToArray();

            var fileInfoDtos = new FileInfoDto[recordNames.Length];
            for (var i = 0; i < recordNames.Length; i++)
            {
                var recordName = recordNames[i];

                try
                {
                    var method = recordRepository.Load(recordName);

                    var recordInfoDto = GetRecordInfoDto(realtimeRepository, recordRepository, folderSizeCache, method, queryRecordSizes);
                    fileInfoDtos[i] = recordInfoDto;
                }
                catch (Exception e)
                {
                    // A record that fails to load becomes an ErrorFileInfoDto carrying the inner
                    // exception's message when there is one, otherwise the exception's own
                    // message, so one bad record does not fail the whole method.
                    var innerExceptionMessage = e.InnerException?.Message ?? e.Message;
                    var errorFileInfoDto = new ErrorFileInfoDto(recordName, "", innerExceptionMessage);
                    fileInfoDtos[i] = errorFileInfoDto;
                }
            }

            return fileInfoDtos;
        }

        internal static MethodRecordInfoDto GetRecordInfoDto(IRealtimeMethodRepository realtimeRepository, IRecordRepository recordRepository, IFolderSizeCache folderSizeCache, OfflineMethod method, bool queryRecordSizes)
        {
            // True when the realtime repository has no method with this Id.
            var recordWasCreatedFromRealtimeMethod = !realtimeRepository.Contains(method.Id);

            var recordContainsResults = recordRepository.HasRecordedData(method.RecordName);
            var recordFolder = recordRepository.GetRecordFolder(method.RecordName);
            // queryRecordSizes selects between GetFolderSizeMb and TryGetFolderSizeMb on the
            // folder size cache; the list handler above always passes false.
            var recordSizeMb = queryRecordSizes ?
                folderSizeCache.GetFolderSizeMb(recordFolder)
                : folderSizeCache.TryGetFolderSizeMb(recordFolder);
            var calibrationCreationTime = recordRepository.GetCalibrationCreationTime(method.RecordName);
            var resultsFolderNames = recordRepository.GetAllResultsFolderNames(method.RecordName).ToArray();

            return MethodFileInfoAssembler.OfflineMethodToRecordInfoDto(method, recordSizeMb, resultsFolderNames, calibrationCreationTime, recordWasCreatedFromRealtimeMethod, recordContainsResults);
        }

        /// <summary>
        /// Returns an empty array without calling the migration service when the record folder does
        /// not exist. Otherwise each path returned by the migration service becomes one DTO, in the
        /// same order, named after the folder's last path segment.
        /// </summary>
        internal static LegacyMethodRecordInfoDto[] GetLegacyRecordInfoDtos(ILegacyRecordsMigrationService migrationService, IRecordRepository recordRepository)
        {
            if (!Directory.Exists(recordRepository.EntityFolder))
            {
                return Array.Empty<LegacyMethodRecordInfoDto>();
            }

            var allLegacyRecordFolderPaths = migrationService.GetAllLegacyRecordFolderPaths(recordRepository).ToArray();
            var legacyRecordInfoDtos = new LegacyMethodRecordInfoDto[allLegacyRecordFolderPaths.Length];
            for (var i = 0; i < allLegacyRecordFolderPaths.Length; i++)
            {
                var legacyRecordFolderPath = allLegacyRecordFolderPaths[i];
                var legacyMethodRecordInfoDto = new LegacyMethodRecordInfoDto(Path.GetFileName(legacyRecordFolderPath), legacyRecordFolderPath);
                legacyRecordInfoDtos[i] = legacyMethodRecordInfoDto;
            }

            return legacyRecordInfoDtos;
        }
    }
}
