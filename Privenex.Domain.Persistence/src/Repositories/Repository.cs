/*
 * Base for repositories that keep their entities under EntityFolder. EnsureEntityFolderExists
 * creates the folder when needed. It also gives the Windows "Everyone" group access to the folder,
 * but only when the folder is empty and on an NTFS drive.
 */
using System.IO;
using System.Linq;
using Privenex.Domain.Repositories;
using Utils.Common;
using Utils.Logger;

namespace Privenex.Domain.Persistence.Repositories
{
    public abstract class Repository : IRepository
    {
        private readonly ILogger _log;

        protected Repository(string entityFolder)
        {
            // The logger is made for the runtime type, so its messages name the derived
            // repository.
            _log = LogManager.GetLogger(GetType());
            EntityFolder = entityFolder;
        }

        public string EntityFolder { get; protected set; }

        public abstract void MoveRepository(string destinationPath);

        /// <summary>
        /// Called before writing. The permission step runs on every call but only does work while
        /// the folder is empty.
        /// </summary>
        protected void EnsureEntityFolderExists()
        {
            DirectoryInfo directory = null;
            if (!Directory.Exists(EntityFolder))
            {
                directory = Directory.CreateDirectory(EntityFolder);
            }

            if (directory == null)
            {
                directory = new DirectoryInfo(EntityFolder);
            }

            SetAccessControlForEveryoneIfEmpty(directory, _log);
        }

        private static void SetAccessControlForEveryoneIfEmpty(DirectoryInfo directoryInfo, ILogger log)
        {
            // Any existing entry stops the step, so permissions are only set on a folder that has
            // just been created or is empty.
            if (Directory.EnumerateFileSystemEntries(directoryInfo.FullName).Any())
            {
                return;
            }

            if (!directoryInfo.IsOnNtfsDrive())
            {
                return;
            }

            try
            {
                if (!directoryInfo.HasAccessControlForEveryone())
                {
                    directoryInfo.SetAccessControlForEveryone();
                }
            }
            catch (System.UnauthorizedAccessException)
            {
                log.Warn("Access denied to add access control for 'Everyone' group for directory '" + directoryInfo.FullName + "'");
            }
        }
    }
}
