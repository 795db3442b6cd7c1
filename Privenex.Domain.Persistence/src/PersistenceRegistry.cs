/*
 * Maps the persistence interfaces to their concrete repositories, caches, exporters and services
 * in a StructureMap registry, so a container built from it resolves them. Most mappings are
 * container singletons, so every consumer of one mapping shares one object. Some interfaces are
 * aliases: a lambda forwards them to another mapping, so several interfaces hand back the same
 * singleton. The non-generic settings repository is also exposed as named instances, one per
 * settings type.
 */
using StructureMap;

using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Computation;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Methods;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Persistence.Exporters;
using Privenex.Domain.Persistence.Repositories;
using Privenex.Domain.Persistence.Repositories.Devices;
using Privenex.Domain.Persistence.Repositories.Domain;
using Privenex.Domain.Persistence.Repositories.Services;
using Privenex.Domain.Persistence.Utility;
using Privenex.Domain.Repositories;
using Privenex.Domain.Repositories.Services;
using Privenex.Domain.Scripts;
using Privenex.Domain.Settings;
using Privenex.Domain.Utilities;

namespace Privenex.Domain.Persistence
{
    public class PersistenceRegistry : Registry
    {
        /// <summary>
        /// The order of mappings within each group matters only where a lambda resolves another
        /// interface, and those lambdas run at resolve time, so they may refer to mappings declared
        /// anywhere in this constructor.
        /// </summary>
        public PersistenceRegistry()
        {
            // MethodEntity
            For<IRealtimeMethod2dRepository>().Use<RealtimeMethod2dRepository>().Singleton();
            // The 2D and 3D method repositories are separate interfaces, each bound to its own
            // singleton implementation.
            For<IRealtimeMethod3dRepository>().Use<RealtimeMethod3dRepository>().Singleton();
            // This is its own mapping to the 2D realtime repository class, not a lambda forwarding
            // to the IRealtimeMethod2dRepository mapping above.
            For<IImageRepository<RealtimeMethod>>().Use<RealtimeMethod2dRepository>().Singleton();
            // Offline method repositories follow the same split into 2D and 3D interfaces as the
            // realtime ones.
            For<IOfflineMethod2dRepository>().Use<OfflineMethod2dRepository>().Singleton();
            For<IOfflineMethod3dRepository>().Use<OfflineMethod3dRepository>().Singleton();

            // RecordEntity
            For<IRecordRepositoryFactory>().Use<RecordRepositoryFactory>().Singleton();

             // Calibration
            For<IImageRepository<Calibration2D>>().Use<CalibrationRepository2D>().Singleton();
            // The 2D and 3D calibration image repositories are each bound once as singletons; the
            // plain repository interfaces below reuse them.
            For<IImageRepository<Calibration3D>>().Use<CalibrationRepository3D>().Singleton();
            // The lambda resolves the image repository singleton, so IRepository<Calibration2D>
            // and IImageRepository<Calibration2D> yield the same object without a second lifecycle
            // here.
            For<IRepository<Calibration2D>>().Use(c => c.GetInstance<IImageRepository<Calibration2D>>());
            // Same forwarding for 3D, so both calibration interfaces share one
            // CalibrationRepository3D instance.
            For<IRepository<Calibration3D>>().Use(c => c.GetInstance<IImageRepository<Calibration3D>>());

            // CameraModel
            For<ICameraModelRepository>().Use<CameraModelRepository>().Singleton();    
            // Both camera model views forward to the single ICameraModelRepository singleton, so
            // state held by that repository is seen through all three interfaces.
            For<IImageRepository<CameraModelEntity>>().Use(c => c.GetInstance<ICameraModelRepository>());
            // Same forwarding as the line above, for the plain repository interface.
            For<IRepository<CameraModelEntity>>().Use(c => c.GetInstance<ICameraModelRepository>());


            // Settings
            For<ISettingsRepository<GlobalTrackingSettings>>().Use<GlobalSettingsFileRepository<GlobalTrackingSettings>>().Singleton();       
            // Calibration settings use their own repository class, while the other settings types
            // use the generic file repository.
            For<ISettingsRepository<GlobalCalibrationSettings>>().Use<GlobalCalibrationSettingsFileRepository>().Singleton();     
            // Each closed generic GlobalSettingsFileRepository<T> is its own singleton, one per
            // settings type.
            For<ISettingsRepository<GlobalCameraSettings>>().Use<GlobalSettingsFileRepository<GlobalCameraSettings>>().Singleton();       
            For<ISettingsRepository<UserSettings>>().Use<GlobalSettingsFileRepository<UserSettings>>().Singleton();              
            For<ISettingsRepository<GeneralSettings>>().Use<GlobalSettingsFileRepository<GeneralSettings>>().Singleton();
            For<ISettingsRepository<LightControlSettings>>().Use<GlobalSettingsFileRepository<LightControlSettings>>().Singleton();
            For<ISettingsRepository<CustomValueScriptSettings>>().Use<GlobalSettingsFileRepository<CustomValueScriptSettings>>().Singleton();
            
            // Each named ISettingsRepository forwards to the typed singleton, so a lookup by the
            // settings type's name, for example "UserSettings", returns the same object as
            // resolving ISettingsRepository<UserSettings>.
            For<ISettingsRepository>().Use(c => c.GetInstance<ISettingsRepository<GlobalTrackingSettings>>()).Named(nameof(GlobalTrackingSettings));
            For<ISettingsRepository>().Use(c => c.GetInstance<ISettingsRepository<GlobalCalibrationSettings>>()).Named(nameof(GlobalCalibrationSettings));
            For<ISettingsRepository>().Use(c => c.GetInstance<ISettingsRepository<GlobalCameraSettings>>()).Named(nameof(GlobalCameraSettings));
            For<ISettingsRepository>().Use(c => c.GetInstance<ISettingsRepository<UserSettings>>()).Named(nameof(UserSettings));
            For<ISettingsRepository>().Use(c => c.GetInstance<ISettingsRepository<GeneralSettings>>()).Named(nameof(GeneralSettings));
            For<ISettingsRepository>().Use(c => c.GetInstance<ISettingsRepository<LightControlSettings>>()).Named(nameof(LightControlSettings));
            For<ISettingsRepository>().Use(c => c.GetInstance<ISettingsRepository<CustomValueScriptSettings>>()).Named(nameof(CustomValueScriptSettings));

            // PersistenceSettings
            For<IPersistenceSettingsRepository>().Use<PersistenceSettingsRepository>().Singleton();

            // Repository
            For<IRepository<DemoCamera>>().Use<DemoCamerasRepository>().Singleton();

            // CustomValueScripts
            For<ICustomValueScriptRepository>().Use<CustomValueScriptRepository>().Singleton();
            // Custom value scripts and generic scripts have separate repositories, each a
            // singleton.
            For<IGenericScriptRepository>().Use<GenericScriptRepository>().Singleton();

            // Output and input configurations are stored through repositories keyed by their
            // interface types.
            For<IRepository<IOutputConfiguration>>().Use<OutputConfigurationRepository>().Singleton();
            For<IRepository<IInputConfiguration>>().Use<InputConfigurationRepository>().Singleton();

            // Exporters
            For<IExporterFactory>().Use<ExporterFactory>().Singleton();
            // The probe exporter factory interface is served by the file-based implementation.
            For<IProbeExporterFactory>().Use<FileProbeExporterFactory>().Singleton();

            // File related utils
            For<ITsvDataFileFactory>().Use<TsvDataFileFactory>().Singleton();

            // Satistics
            For< IFolderSizeCache >().Use<FolderSizeCache>().Singleton();

            // Legacy
            For<IImageMaskDetector>().Use<ImageMaskDetector>().Singleton();
            // The 2D and 3D caches of methods referencing calibrations are separate singletons.
            For<IMethodsReferencingCalibration2dCache>().Use<MethodsReferencingCalibration2dCache>().Singleton();
            For<IMethodsReferencingCalibration3dCache>().Use<MethodsReferencingCalibration3dCache>().Singleton();
     
            // The legacy records migration service is a singleton like the caches above.
            For<ILegacyRecordsMigrationService>().Use<LegacyRecordsMigrationService>().Singleton();

            // Camera model serialization is a singleton service separate from the camera model
            // repository.
            For<ICameraModelSerializationService>().Use<CameraModelSerializationService>().Singleton();
        }
    }
}
