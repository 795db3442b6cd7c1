/*
 * Configures the StructureMap registry for the settings module. It sets the shared main-content
 * names for the settings and device selection pages and registers both pages as named object
 * instances. It registers six settings view models as named ISettingsViewModel instances. It then
 * scans this assembly so that other types are picked up by default conventions.
 */
using Privenex.Infrastructure;
using MideNia.Settings.ViewModels;
using MideNia.Settings.Views;
using StructureMap;

namespace MideNia.Settings
{
    public class SettingsModuleRegistry : Registry
    {
        public SettingsModuleRegistry()
        {
            // The static name must be set before the next line, which uses it as the registration
            // key.
            MainContentNames.SettingsPage = nameof(SettingsPage);
            For<object>().Use<SettingsPage>().Named(MainContentNames.SettingsPage);

            MainContentNames.DeviceSelectionPage = nameof(DeviceSelectionPage);
            For<object>().Use<DeviceSelectionPage>().Named(MainContentNames.DeviceSelectionPage);

            // Consumers resolve these instances by the key string, and this key does not match the
            // class name.
            For<ISettingsViewModel>().Use<TrackingSettingsViewModel>().Named("ComputationSettings");
            For<ISettingsViewModel>().Use<CamerasSettingsViewModel>().Named("CamerasSettings");
            For<ISettingsViewModel>().Use<LightControlSettingsViewModel>().Named("LightControlSettings");
            For<ISettingsViewModel>().Use<CalibrationSettingsViewModel>().Named("CalibrationSettings");
            For<ISettingsViewModel>().Use<GeneralSettingsViewModel>().Named("GeneralSettings");
            For<ISettingsViewModel>().Use<ScriptingSettingsViewModel>().Named("ScriptingSettings");
            
            // StructureMap's default conventions map an interface IName to a class Name in the
            // scanned assembly.
            Scan(scanner =>
            {
                scanner.TheCallingAssembly();
                scanner.WithDefaultConventions();
            });
        }
    }
}
