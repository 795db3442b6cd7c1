/*
 * Prism module that, once initialized, registers a data template for each view and view model pair
 * so the settings screens can show the right view for the view model being displayed.
 * RegisterTypes adds nothing, and the view model types themselves are registered with StructureMap
 * by OutputsModuleRegistry. OnInitialized only resolves the resource dictionary register and makes
 * one call per pair, with the view type first and the view model type second. ModbusConfiguration
 * and EditConfigurationDialog are each paired twice, once with an output view model and once with
 * an input view model, so one view serves both directions.
 */
using System.Windows;
using MideNia.Outputs.ViewModels;
using MideNia.Outputs.Views;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Prism.Ioc;
using Prism.Modularity;
using Utils.Wpf.Common.Generic;

namespace MideNia.Outputs
{
    public class OutputsModule : IModule
    {
        /// <summary>
        /// Left empty on purpose: none of this module's types go into the Prism container.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {}

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Resolved here rather than injected, so the register must already be in the container
            // when this module initializes.
            var resourceDictionaryRegister = containerProvider.Resolve<IResourceDictionaryRegister>();
            resourceDictionaryRegister.RegisterDataTemplate<OutputDeviceSettings,OutputSettingsViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<InputDeviceSettings,InputSettingsViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<AdvantechOutputConfiguration,AdvantechOutputConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<MccOutputConfiguration,MccOutputConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<HpVideoConfiguration,HpVideoConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<DoliConfiguration,DoliConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<DigitalOutputDeviceConfiguration,DigitalOutputConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<PrivenexApiConfiguration,PrivenexApiConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<MercuryRtConfiguration,MercuryRtConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<PulseGenOutputConfiguration,PulseGenOutputConfigurationViewModel>();
            // The same dialog view is paired again with the input dialog view model further down.
            resourceDictionaryRegister.RegisterDataTemplate<EditConfigurationDialog,EditOutputConfigurationDialogViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<ModbusConfiguration,ModbusOutputConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<DigitalDeviceConfiguration,DigitalInputConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<AdvantechInputConfiguration,AdvantechInputConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<MccInputConfiguration,MccInputConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<AnalogInputChannelConfiguration,AnalogInputChannelConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<MccInputChannelConfiguration,MccInputChannelConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<PixConnectConfiguration,PixConnectConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<Zp500NConfiguration,Zp500NConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<Epsilon3590VhrConfiguration,Epsilon3590VhrConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<HeControllerConfiguration,HeControllerConfigurationViewModel>();
            // Second pairing of ModbusConfiguration, this time with the input view model; the
            // output one was registered above.
            resourceDictionaryRegister.RegisterDataTemplate<ModbusConfiguration,ModbusInputConfigurationViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<EditConfigurationDialog,EditInputConfigurationDialogViewModel>();
        }
    }
}
