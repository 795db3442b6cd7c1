namespace Privenex.Domain.Devices.LightControl
{
    /// <summary>
    /// Settings of one light control adapter.
    /// </summary>
    public interface ILightControlConfiguration
    {
        bool RunOnApplicationStart { get; }

        string? PortName { get; }

        string? DeviceName { get; }

        LightControlTriggerMode TriggerMode { get; }
    }

    /// <summary>
    /// Edge of the input signal that triggers the light; the values are the bytes the adapter uses.
    /// </summary>
    public enum LightControlTriggerMode
    {
        Rising = 0,
        Falling = 1
    }
}
