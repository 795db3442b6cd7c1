/*
 * Settings repository that puts each settings type's file in a "GlobalSettings" folder under the
 * application data folder.
 */
using Privenex.Domain.Common;

namespace Privenex.Domain.Persistence.Repositories
{
    public class GlobalSettingsFileRepository<T> : SettingsFileRepository<T>
        where T : class, ISerializableEntity, new()
    {
        private const string SettingsFolder = "GlobalSettings";

        public GlobalSettingsFileRepository(IAppFilePaths appFilePaths) : 
            base(appFilePaths.DataFolder, SettingsFolder)
        {
        }
    }
}
