namespace Privenex.Domain.Devices
{
    /// <summary>
    /// The Mercury RT device as registered: its public interface, a values output and a COM port
    /// detectable output in one instance.
    /// </summary>
#pragma warning disable 612
    internal interface IMercuryRtOutputDeviceInternal : IMercuryRtOutputDevice, IValuesOutputDevice, ISerialDetectableOutputDevice
#pragma warning restore 612
    {
    }

    internal interface IHeControllerDeviceInternal : IHeControllerDevice, IInputDevice
    {
    }

    internal interface IPixConnectDeviceInternal : IPixConnectDevice, IInputDevice
    {
    }
}
