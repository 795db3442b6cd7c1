/*
 * A Prism module that adds no container registrations of its own. On initialization it resolves
 * the resource-dictionary register and pairs each dialog and high-speed panel view with its
 * view-model type through RegisterDataTemplate. The register is used only in OnInitialized, so it
 * must be resolvable from the container by the time Prism initializes this module.
 */
using Prism.Ioc;
using Prism.Modularity;

namespace MideNia.Measurement {
    public class MeasurementModule : IModule {

        /// <summary>
        /// Empty, so this module relies on other registrations for everything it resolves,
        /// including the register used below.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry) {
        }

        public void OnInitialized(IContainerProvider containerProvider) {
            var dataTemplateRegister = containerProvider.Resolve<Utils.Wpf.Common.Generic.IResourceDictionaryRegister>();
            // Each call pairs a view type, the first generic argument, with the view-model type it
            // presents, the second; the order of these calls carries no dependency.
            dataTemplateRegister.RegisterDataTemplate<MideNia.Measurement.Views.Devices.UpdateOutputsDialog, MideNia.Measurement.ViewModels.Devices.UpdateOutputsDialogViewModel>();
            dataTemplateRegister.RegisterDataTemplate<MideNia.Measurement.Views.Devices.UpdateInputsDialog, MideNia.Measurement.ViewModels.Devices.UpdateInputsDialogViewModel>();
            dataTemplateRegister.RegisterDataTemplate<MideNia.Measurement.Views.PlaybackToVideoOptionsDialog, MideNia.Measurement.ViewModels.PlaybackToVideoOptionsDialogViewModel>();
            dataTemplateRegister.RegisterDataTemplate<MideNia.Measurement.Views.RealTimeVideoExportOptionsDialog, MideNia.Measurement.ViewModels.RealTimeVideoExportOptionsDialogViewModel>();
            dataTemplateRegister.RegisterDataTemplate<MideNia.Measurement.Views.SaveRecordDialog, MideNia.Measurement.ViewModels.SaveRecordDialogViewModel>();
            dataTemplateRegister.RegisterDataTemplate<MideNia.Measurement.Views.HighSpeed.DynamicToolsPanel, MideNia.Measurement.ViewModels.HighSpeed.DynamicToolsPanelViewModel>();
            dataTemplateRegister.RegisterDataTemplate<MideNia.Measurement.Views.HighSpeed.HighSpeedToolsPanel, MideNia.Measurement.ViewModels.HighSpeed.HighSpeedToolsPanelViewModel>();
            dataTemplateRegister.RegisterDataTemplate<MideNia.Measurement.Views.HighSpeed.HighSpeedStorageControlPanel, MideNia.Measurement.ViewModels.HighSpeed.HighSpeedStorageControlPanelViewModel>();
        }
    }
}
