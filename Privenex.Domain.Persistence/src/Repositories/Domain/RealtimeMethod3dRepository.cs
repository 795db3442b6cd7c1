/*
 * Stores realtime 3D methods by extending the generic realtime repository with a 3D surrogate
 * provider for XML, a suffixed per-method data folder and stereo estimate data kept with each
 * method. Load and save each call the base implementation first. They then require a
 * MethodConfig3D and read or write its stereo estimate data under the same method name.
 */
using System;

using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Pose;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Persistence.Methods;
using Privenex.Domain.Repositories;

using Utils.Common;

using WpfCanvas.ProbeServices;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    /// <summary>
    /// Realtime method repository.
    /// </summary>
    internal class RealtimeMethod3dRepository : RealtimeMethodRepository<Calibration3D, ICalibration3D>, IRealtimeMethod3dRepository
    {
        /// <summary>
        /// Suffix appended to every per-method data folder path. It is read once from the
        /// application file paths in the constructor.
        /// </summary>
        private readonly string _computedDataFolder3dSuffix;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RealtimeMethod3dRepository"/> class.
        /// </summary>
        /// <param name="appFilePaths">The application file paths.</param>
        /// <param name="calibrationRepository">The calibration repository.</param>
        /// <param name="settingsRepository">The settings repository.</param>
        /// <param name="layoutServices">The layout services.</param>
        public RealtimeMethod3dRepository(IAppFilePaths appFilePaths, IRepository<Calibration3D> calibrationRepository, ISettingsRepository<GlobalTrackingSettings> settingsRepository, IProbeLayoutService[] layoutServices)
            : base(appFilePaths.DataFolder, 
                  appFilePaths.MethodFolderName, 
                  appFilePaths.Method3dFileExtension,
                  new XmlFileSerializer(new RealtimeMethod3dSurrogateProvider()),
                  calibrationRepository,
                  settingsRepository,
                  layoutServices)
        {
            _computedDataFolder3dSuffix = appFilePaths.ComputedDataFolder3dSuffix;
        }

        #endregion

        /// <summary>
        /// The base Remove deletes GetMethodDataFolder(name), so it deletes this suffixed folder.
        /// For a method A and a suffix S, the result is the base folder for A followed directly by
        /// S, with no separator added.
        /// </summary>
        public override string GetMethodDataFolder(string methodName) => base.GetMethodDataFolder(methodName) + _computedDataFolder3dSuffix;

        public override RealtimeMethod Load(string name)
        {
            var method = base.Load(name);

            // The type check runs after the base load, so a non-3D config is fully deserialized
            // before NotSupportedException is thrown.
            if (!(method.MethodConfig is MethodConfig3D config)) { throw new NotSupportedException("MethodConfig3D expected."); }            
            
            // Stereo estimate data is fetched by a separate call keyed by the same name and
            // attached to the config before the method is returned.
            config.StereoEstimateData = LoadStereoEstimateDataInternal(name);

            return method;
        }

        protected override void SaveImpl(string name, RealtimeMethod entity)
        {
            // The base save runs before the type check. A method whose config is not
            // MethodConfig3D is therefore already written when the exception is thrown, and no
            // stereo data is saved for it.
            base.SaveImpl(name, entity);

            if (!(entity.MethodConfig is MethodConfig3D config)) { throw new NotSupportedException("MethodConfig3D expected."); }
                        
            SaveStereoEstimateDataInternal(name, config.StereoEstimateData);           
        }


    }
}
