/*
 * Registers device types with the StructureMap container. Each output and input device class is
 * added as a named singleton. For the Mercury RT, HE controller and PIX Connect devices, an
 * internal interface owns the single instance, and both the public interface and the named
 * IOutputDevice or IInputDevice entry resolve to it. Two locator delegates let callers fetch a
 * device by its registration name at run time.
 */
using Privenex.Domain.Devices.Devices;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Outputs;

using StructureMap;

namespace Privenex.Domain.Devices
{
    public class DevicesRegistry : Registry
    {
        public DevicesRegistry()
        {
            For<IValueSenderFactory>().Use<ValueSenderFactory>();

            // Named registrations are keyed by the constants in OutputDeviceNames. Singleton means
            // every resolution of a given name yields the same device object for this container.
            For<IOutputDevice>().Add<AdvantechOutputDevice>().Named(OutputDeviceNames.Advantech).Singleton();
            For<IOutputDevice>().Add<MccOutputDevice>().Named(OutputDeviceNames.Mcc).Singleton();

            For<IOutputDevice>().Add<PrivenexOutputDevice>().Named(OutputDeviceNames.PrivenexApi).Singleton();
            For<IOutputDevice>().Add<DigitalOutputDevice>().Named(OutputDeviceNames.DigitalOutput).Singleton();
            For<IOutputDevice>().Add<DoliOutputDevice>().Named(OutputDeviceNames.DoliOutput).Singleton();
            For<IOutputDevice>().Add<HpVideoOutputDevice>().Named(OutputDeviceNames.HpVideo).Singleton();
            For<IOutputDevice>().Add<PulseGenOutputDevice>().Named(OutputDeviceNames.PulseGen).Singleton();
            For<IOutputDevice>().Add<ModbusOutputDevice>().Named(OutputDeviceNames.ModbusOutput).Singleton();

            // The lambdas below resolve the internal interface rather than constructing a new
            // object, so the public interface and the named IOutputDevice entry share the one
            // singleton. Registering the class directly under those types would create separate
            // instances.
            For<IMercuryRtOutputDeviceInternal>().Use<MercuryRtOutputDevice>().Singleton();
            For<IMercuryRtOutputDevice>().Use(ctx => ctx.GetInstance<IMercuryRtOutputDeviceInternal>());
            For<IOutputDevice>().Use(ctx => ctx.GetInstance<IMercuryRtOutputDeviceInternal>()).Named(OutputDeviceNames.MercuryRt);

            For<IInputDevice>().Add<DigitalInputDevice>().Named(InputDeviceNames.DigitalInput).Singleton();
            For<IInputDevice>().Add<AdvantechInputDevice>().Named(InputDeviceNames.AdvantechInput).Singleton();
            For<IInputDevice>().Add<MccInputDevice>().Named(InputDeviceNames.MccInput).Singleton();
            For<IInputDevice>().Add<Zp500NInputDevice>().Named(InputDeviceNames.Zp500N).Singleton();
            For<IInputDevice>().Add<ModbusInputDevice>().Named(InputDeviceNames.ModbusInput).Singleton();
            For<IInputDevice>().Add<Epsilon3590VhrInputDevice>().Named(InputDeviceNames.Epsilon3590Vhr).Singleton();

            For<IHeControllerDeviceInternal>().Use<HeControllerInputDevice>().Singleton();
            For<IHeControllerDevice>().Use(ctx => ctx.GetInstance<IHeControllerDeviceInternal>());
            For<IInputDevice>().Use(ctx => ctx.GetInstance<IHeControllerDeviceInternal>()).Named(InputDeviceNames.HeController);

            For<IPixConnectDeviceInternal>().Use<PixConnectInputDevice>().Singleton();
            For<IPixConnectDevice>().Use(ctx => ctx.GetInstance<IPixConnectDeviceInternal>());
            For<IInputDevice>().Use(ctx => ctx.GetInstance<IPixConnectDeviceInternal>()).Named(
                InputDeviceNames.PixConnect);

            For<ILightControlDeviceManager>().Use<LightControlDeviceManager>().Singleton();

            // Each locator delegate resolves a device only when it is called with a name, which
            // should be one of the InputDeviceNames or OutputDeviceNames constants used in the
            // named registrations above.
            For<OutputDeviceLocator>().Use(ctx => GetOutputDevice(ctx));
            For<InputDeviceLocator>().Use(ctx => GetInputDevice(ctx));

            For<ILightControlDeviceFactory>().Use<LightControlDeviceFactory>();
        }

        private static OutputDeviceLocator GetOutputDevice(IContext ctx)
        {
            return name => ctx.GetInstance<IOutputDevice>(name);
        }

        private static InputDeviceLocator GetInputDevice(IContext ctx)
        {
            return name => ctx.GetInstance<IInputDevice>(name);
        }
    }
}
