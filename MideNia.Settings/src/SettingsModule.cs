/*
 * Registers a data template for each settings view and view-model pair when the module starts, so
 * each view model is paired with the control that displays it. RegisterTypes adds nothing to the
 * container, and all the work happens in OnInitialized through the resource-dictionary register it
 * resolves. The first type argument of each call is the view and the second is its view model.
 */
using MideNia.Settings.ViewModels;
using MideNia.Settings.Views;
using Utils.Wpf.Common.Generic;
using Prism.Ioc;
using Prism.Modularity;

namespace MideNia.Settings
{
    /// <summary>
    /// Application module for settings configuration.
    /// </summary>
    public class SettingsModule : IModule
    {
        /// <summary>
        /// Registers the module's types with the Container.
        /// </summary>
        /// <param name="containerRegistry">The container registry.</param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>
        /// Runs after the module's types are registered and adds ten view/view-model template
        /// pairs.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The register has to be present in the container already, because this module's
            // RegisterTypes adds nothing.
            IResourceDictionaryRegister resourceRegister = containerProvider.Resolve<IResourceDictionaryRegister>();

            // The three device connection views come from the shared controls assembly, but their
            // view models come from this module.
            resourceRegister.RegisterDataTemplate<MideNia.Common.Controls.Views.ComPortSettingsControl, ViewModels.DeviceConfigurations.ComPortSettingsViewModel>();
            resourceRegister.RegisterDataTemplate<MideNia.Common.Controls.Views.TcpServerSettingsControl, ViewModels.DeviceConfigurations.TcpServerSettingsViewModel>();
            resourceRegister.RegisterDataTemplate<MideNia.Common.Controls.Views.TcpClientSettingsControl, ViewModels.DeviceConfigurations.TcpClientSettingsViewModel>();
            resourceRegister.RegisterDataTemplate<LightControlSettings, LightControlSettingsViewModel>();
            resourceRegister.RegisterDataTemplate<CameraSettings, CamerasSettingsViewModel>();
            resourceRegister.RegisterDataTemplate<TrackingSettings, TrackingSettingsViewModel>();
            resourceRegister.RegisterDataTemplate<CalibrationSettings, CalibrationSettingsViewModel>();
            resourceRegister.RegisterDataTemplate<GeneralSettings, GeneralSettingsViewModel>();
            resourceRegister.RegisterDataTemplate<SelectMasterCameraDialog, SelectMasterCameraDialogViewModel>();
            resourceRegister.RegisterDataTemplate<ScriptingSettings, ScriptingSettingsViewModel>();
        }
    }
}
