/*
 * Creates 2D and 3D record repositories for a given data folder and method name. Each call returns
 * a new repository. Every repository receives the same settings repository, layout services, file
 * paths and folder size cache that were passed to this factory's constructor. The factory itself
 * holds no state for any single record.
 */
#nullable enable
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Persistence.Repositories.Domain;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using WpfCanvas.ProbeServices;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Persistence.Repositories
{
    internal class RecordRepositoryFactory : IRecordRepositoryFactory
    {
        private readonly ISettingsRepository<GlobalTrackingSettings> _settingsRepository;
        /// <summary>
        /// The array is handed by reference to every repository created here, so all of them share
        /// the same services.
        /// </summary>
        private readonly IProbeLayoutService[] _layoutServices;
        private readonly IAppFilePaths _appFilePaths;
        private readonly IFolderSizeCache _folderSizeCache;

        public RecordRepositoryFactory(ISettingsRepository<GlobalTrackingSettings> settingsRepository, IProbeLayoutService[] layoutServices, IAppFilePaths appFilePaths, IFolderSizeCache folderSizeCache)
        {
            _settingsRepository = settingsRepository;
            _layoutServices = layoutServices;
            _appFilePaths = appFilePaths;
            _folderSizeCache = folderSizeCache;
        }

        /// <summary>
        /// Creates a new instance on each call, so two calls with the same arguments give separate
        /// repositories.
        /// </summary>
        public IRecord2dRepository CreateRecord2dRepository(string dataFolder, string methodName) =>
            new Record2dRepository(dataFolder, methodName, _settingsRepository, _layoutServices, _appFilePaths, _folderSizeCache);

        public IRecord3dRepository CreateRecord3dRepository(string dataFolder, string methodName) =>
            new Record3dRepository(dataFolder, methodName, _settingsRepository, _layoutServices, _appFilePaths, _folderSizeCache);
    }
}
