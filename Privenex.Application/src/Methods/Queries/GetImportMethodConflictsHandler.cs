/*
 * Scans a zip archive chosen for import and returns the names of files in it that would collide
 * with stored 2D or 3D realtime methods, offline method records or calibrations. Each entry's last
 * two path segments are taken as the parent folder and the file name. The file extension decides
 * which repository is asked. Realtime methods and calibrations are matched by file name without
 * extension. Offline records are matched inside the record repository of the method named by the
 * parent folder. The archive is only read; nothing is extracted.
 */
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using MediatR;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Methods.Queries
{
	public class GetImportMethodConflictsHandler : IRequestHandler<GetImportMethodConflicts, string[]>
	{
		private readonly IAppFilePaths _appFilePaths;

		private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
		private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
		private readonly IOfflineMethodRepository _offlineMethod2dRepository;
		private readonly IOfflineMethodRepository _offlineMethod3dRepository;
		private readonly IRepository<Calibration2D> _calibration2dRepository;
		private readonly IRepository<Calibration3D> _calibration3dRepository;

		public GetImportMethodConflictsHandler(IAppFilePaths appFilePaths,
			IRealtimeMethod2dRepository realtimeMethod2dRepository, IRealtimeMethod3dRepository realtimeMethod3dRepository,
			IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository,
			IRepository<Calibration2D> calibration2dRepository, IRepository<Calibration3D> calibration3dRepository)
		{
			_appFilePaths = appFilePaths;
			_realtimeMethod2dRepository = realtimeMethod2dRepository;
			_realtimeMethod3dRepository = realtimeMethod3dRepository;
			_offlineMethod2dRepository = offlineMethod2dRepository;
			_offlineMethod3dRepository = offlineMethod3dRepository;
			_calibration2dRepository = calibration2dRepository;
			_calibration3dRepository = calibration3dRepository;
		}

		public Task<string[]> Handle(GetImportMethodConflicts request, CancellationToken cancellationToken)
		{
			// The file is opened read-only while still letting other handles read and write it.
			// Both the stream and the archive are disposed when Handle returns its already
			// completed task.
			using (var archiveStream = File.Open(request.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Read))
				{
					var conflicts = new List<string>();
					//By expanding all conflicting method must be detected
					var method2dExt = _appFilePaths.Method2dFileExtension;
					var method3dExt = _appFilePaths.Method3dFileExtension;
					var offline2dExt = _appFilePaths.OfflineMethod2dFileExtension;
					var offline3dExt = _appFilePaths.OfflineMethod3dFileExtension;
					var cal2dExt = _appFilePaths.Calibration2dFileExtension;
					var cal3dExt = _appFilePaths.Calibration3dFileExtension;
					foreach (var e in archive.Entries)
					{
						// Splitting on both separator characters accepts entries written with
						// either slash. For example, 'A/B/c.x' gives the parts ['A', 'B', 'c.x'].
						var fullPathInArchive = e.FullName.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
						// Entries at the archive root have no parent folder, so they are never
						// reported.
						if (fullPathInArchive.Length < 2)
							continue;

						// Only the last two segments matter. For 'A/B/c.x' the parent is 'B' and
						// the file name is 'c.x'; 'A' is ignored.
						var parentFolderName = fullPathInArchive[fullPathInArchive.Length - 2];
						var fileName = fullPathInArchive[fullPathInArchive.Length - 1];

						// The || chain stops at the first match, so each entry adds its name at
						// most once. The same name can still appear more than once if several
						// entries share it.
						if (IsConflictFile(fileName, _realtimeMethod2dRepository, method2dExt)
							|| IsConflictFile(fileName, _realtimeMethod3dRepository, method3dExt)
							|| IsConflictFile(fileName, parentFolderName, _offlineMethod2dRepository, offline2dExt)
							|| IsConflictFile(fileName, parentFolderName, _offlineMethod3dRepository, offline3dExt)
							|| IsConflictFile(fileName, _calibration2dRepository, cal2dExt)
							|| IsConflictFile(fileName, _calibration3dRepository, cal3dExt)
						)
						{
							conflicts.Add(fileName);
						}
					}
					return Task.FromResult(conflicts.ToArray());
				}
			}
		}

		/// <summary>
		/// Matches a file against a repository holding one entity per file. Only names ending with
		/// the given extension count, and the entity is looked up by the name without its
		/// extension, so 'M1.x' is checked as 'M1'.
		/// </summary>
		private static bool IsConflictFile(string fileName, IMultipleEntitiesRepository repository, string fileExtension)
		{
			if (!fileName.EndsWith(fileExtension))
				return false;

			var entityName = Path.GetFileNameWithoutExtension(fileName);
			return repository.Contains(entityName);
		}

		/// <summary>
		/// Offline records are stored per method. The parent folder name, with any extension
		/// removed, selects that method's record repository, and the file name without extension is
		/// looked up in it.
		/// </summary>
		private static bool IsConflictFile(string fileName, string folderName, IOfflineMethodRepository repository, string fileExtension)
		{
			if (!fileName.EndsWith(fileExtension))
				return false;

			var entityName = Path.GetFileNameWithoutExtension(fileName);
			var methodName = Path.GetFileNameWithoutExtension(folderName);
			return repository.CreateRecordRepository(methodName).Contains(entityName);
		}
	}
}
