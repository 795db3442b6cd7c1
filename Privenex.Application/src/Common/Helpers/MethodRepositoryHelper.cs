/*
 * Merges method identifiers from separate 2D and 3D repositories, each split into offline and
 * realtime stores, into one list of API method names, and resolves such names back to an
 * identifier, a 2D/3D kind and a record folder. An identifier found in both the 2D and 3D lists
 * gets the matching file extension appended, so the two entries stay distinct. Only the offline
 * repositories are used for record folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Repositories;
using Privenex.Domain.Common;
using System.IO;

namespace Privenex.Application.Common.Helpers
{
	public class MethodRepositoryHelper
	{
		private readonly IOfflineMethodRepository _offline2dRepository;
		private readonly IOfflineMethodRepository _offline3dRepository;
		private readonly IRealtimeMethodRepository _realtime2dRepository;
		private readonly IRealtimeMethodRepository _realtime3dRepository;
		private readonly IAppFilePaths _appFilePaths;

		/// <summary>
		/// Every dependency is required; a null argument throws ArgumentNullException naming the
		/// parameter that was null.
		/// </summary>
		public MethodRepositoryHelper(IOfflineMethod2dRepository offlineMethod2dRepository, 
			IOfflineMethod3dRepository offlineMethod3dRepository,
			IRealtimeMethod2dRepository realtimeMethod2dRepository,
			IRealtimeMethod3dRepository realtimeMethod3dRepository,
			IAppFilePaths appFilePaths)
		{
			_offline2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
			_offline3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
			_realtime2dRepository = realtimeMethod2dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod2dRepository));
			_realtime3dRepository = realtimeMethod3dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod3dRepository));
			_appFilePaths = appFilePaths ?? throw new ArgumentNullException(nameof(appFilePaths));
		}

		public List<string> GetRealtimeMethodNames()
		{
			var methods2d = _realtime2dRepository.FindAll().ToList();
			var methods3d = _realtime3dRepository.FindAll().ToList();
			return GetMethodNames(methods2d, methods3d);
		}

		public List<string> GetOfflineMethodNames()
		{
			var methods2d = _offline2dRepository.FindAll().ToList();
			var methods3d = _offline3dRepository.FindAll().ToList();
			return GetMethodNames(methods2d, methods3d);
		}

		/// <summary>
		/// Example: 2D [a, b] and 3D [b, c] give [a, b.&lt;2D extension&gt;, c, b.&lt;3D
		/// extension&gt;]. Because Except also removes duplicates, repeated identifiers within one
		/// list appear once.
		/// </summary>
		private List<string> GetMethodNames(IList<string> methods2d, IList<string> methods3d)
		{
			var mutualMethods = methods2d.Intersect(methods3d).ToList();
			var names = methods2d.Except(mutualMethods).ToList();
			foreach (var methodId in mutualMethods)
			{
				names.Add(GetApiMethod2dName(methodId));
			}

			names.AddRange(methods3d.Except(mutualMethods));
			foreach (var methodId in mutualMethods)
			{
				names.Add(GetApiMethod3dName(methodId));
			}

			return names;
		}

		private string GetApiMethod3dName(string methodId)
		{
			return methodId + "." + _appFilePaths.Method3dFileExtension;
		}

		private string GetApiMethod2dName(string methodId)
		{
			return methodId + "." + _appFilePaths.Method2dFileExtension;
		}

		public bool Is3dMethod(string methodName)
		{
			// An empty name would match no extension or repository, so it is rejected here
			// instead.
			if (string.IsNullOrEmpty(methodName)) throw new ArgumentException("Value cannot be null or empty.", nameof(methodName));

			// The extensions are compared without the dot, so any name ending in those characters
			// matches. The 2D extension is tested first and wins if a name ends with both.
			if (methodName.EndsWith(_appFilePaths.Method2dFileExtension)) return false;
			if (methodName.EndsWith(_appFilePaths.Method3dFileExtension)) return true;

			// Without an extension, the 2D repositories are searched before the 3D ones, so an
			// identifier stored in both resolves as 2D. A name found in neither throws
			// ArgumentException.
			if (_offline2dRepository.Contains(methodName) || _realtime2dRepository.Contains(methodName)) return false;
			if (_offline3dRepository.Contains(methodName) || _realtime3dRepository.Contains(methodName)) return true;

			throw new ArgumentException("Requested method does not exists.");
		}
		
		public string GetMethodIdFromApiMethodName(string methodName)
		{
			if (methodName == null) throw new ArgumentNullException(nameof(methodName));

			// Only a recognised 2D or 3D extension is stripped, so "m1.<3D extension>" gives "m1".
			// Either branch also drops any directory part of the name.
			if (methodName.EndsWith(_appFilePaths.Method2dFileExtension) ||
				methodName.EndsWith(_appFilePaths.Method3dFileExtension))
			{
				return Path.GetFileNameWithoutExtension(methodName);
			}

			return Path.GetFileName(methodName);
		}

		public string GetRecordFolder(string methodName, string recordName, bool is3dMethod)
		{
			var methodRepository = is3dMethod ? _offline3dRepository : _offline2dRepository;
			var recordRepository = methodRepository.CreateRecordRepository(methodName);
			
			// A null or empty record name selects the latest record folder of the method.
			return string.IsNullOrEmpty(recordName) 
				? recordRepository.GetLatestRecordFolder(false) 
				: recordRepository.GetRecordFolder(recordName);
		}
	}
}
