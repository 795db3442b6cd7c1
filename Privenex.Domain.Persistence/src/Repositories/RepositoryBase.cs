using System;
using System.IO;
using System.Linq;
using Privenex.Domain.Repositories;
using Utils.Common;
using Utils.Logger;

namespace Privenex.Domain.Persistence.Repositories
{
	public abstract class RepositoryBase : IRepository
	{
		public string EntityFolder
		{
			get;
			protected set;
		}

		/// <summary>
		/// Sets access control for 'Everyone' group if folder is empty. Otherwise user <see cref="UnauthorizedAccessException"/> user rights might be too low.
		/// </summary>
		/// <param name="directoryInfo"></param>
		/// <param name="log"></param>
		protected static void SetAccessControlForEveryoneIfEmpty(DirectoryInfo directoryInfo, ILogger log)
		{
			// Only empty folders get the 'Everyone' rule, so existing content and its rights are
			// never changed here.
			if (Directory.EnumerateFileSystemEntries(directoryInfo.FullName).Any())
				return; // folder has content already

			try
			{
				if (!directoryInfo.HasAccessControlForEveryone())
					directoryInfo.SetAccessControlForEveryone(); // process has insufficient permission - requires admin rights
			}
			catch (UnauthorizedAccessException)
			{
				log.Warn($"Access denied to add access control for 'Everyone' group for directory '{directoryInfo.FullName}'");

				// If folder is empty the misssing permission can cause UnauthorizedAccessException when opening
				// folder by administrator. If folder contain items, then there is most likely other reason to
				// UnauthorizedAccessException as user has ChangePermissions by default and thus he can manage the
				// access himself.
			}
		}

		public abstract void MoveRepository(string destinationPath);
	}
}
