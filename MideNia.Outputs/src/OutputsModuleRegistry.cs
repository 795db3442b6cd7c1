/*
 * StructureMap registry that wires this assembly's settings view models to their interfaces. The
 * two top-level settings screens are registered as named instances of ISettingsViewModel, so a
 * caller can ask for either one by name. Each device configuration view model is added, with Add,
 * to the list for either the output or the input interface, so asking for all instances of that
 * interface yields every device type. Finally, the calling assembly is scanned with default
 * conventions, which maps an interface to the class whose name matches it.
 */
using MideNia.Outputs.ViewModels;
using MideNia.Settings.ViewModels;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using StructureMap;

namespace MideNia.Outputs
{
    public class OutputsModuleRegistry : Registry
    {
        public OutputsModuleRegistry()
        {
            For<ISettingsViewModel>().Use<OutputSettingsViewModel>().Named("OutputDevicesSettings");
            For<ISettingsViewModel>().Use<InputSettingsViewModel>().Named("InputDevicesSettings");
            // PulseGen and Advantech output view models also get a default for their own
            // interface, in addition to being entries in the output list below.
            For<IPulseGenOutputConfigurationViewModel>().Use<PulseGenOutputConfigurationViewModel>();
            For<IAdvantechOutputConfigurationViewModel>().Use<AdvantechOutputConfigurationViewModel>();
            For<IOutputDeviceConfigurationViewModel>().Add<AdvantechOutputConfigurationViewModel>();
            For<IOutputDeviceConfigurationViewModel>().Add<MccOutputConfigurationViewModel>();
            For<IOutputDeviceConfigurationViewModel>().Add<HpVideoConfigurationViewModel>();
            For<IOutputDeviceConfigurationViewModel>().Add<DoliConfigurationViewModel>();
            For<IOutputDeviceConfigurationViewModel>().Add<DigitalOutputConfigurationViewModel>();
            For<IOutputDeviceConfigurationViewModel>().Add<PrivenexApiConfigurationViewModel>();
            For<IOutputDeviceConfigurationViewModel>().Add<MercuryRtConfigurationViewModel>();
            For<IOutputDeviceConfigurationViewModel>().Add<PulseGenOutputConfigurationViewModel>();
            For<IOutputDeviceConfigurationViewModel>().Add<ModbusOutputConfigurationViewModel>();
            // Same pattern for inputs: eight view models are collected under the input interface.
            For<IInputDeviceConfigurationViewModel>().Add<DigitalInputConfigurationViewModel>();
            For<IInputDeviceConfigurationViewModel>().Add<AdvantechInputConfigurationViewModel>();
            For<IInputDeviceConfigurationViewModel>().Add<MccInputConfigurationViewModel>();
            For<IInputDeviceConfigurationViewModel>().Add<PixConnectConfigurationViewModel>();
            For<IInputDeviceConfigurationViewModel>().Add<Zp500NConfigurationViewModel>();
            For<IInputDeviceConfigurationViewModel>().Add<HeControllerConfigurationViewModel>();
            For<IInputDeviceConfigurationViewModel>().Add<ModbusInputConfigurationViewModel>();
            For<IInputDeviceConfigurationViewModel>().Add<Epsilon3590VhrConfigurationViewModel>();

            Scan(scanner =>
            {
                scanner.TheCallingAssembly();
                scanner.WithDefaultConventions();
            });
        }
    }
}
