using Utility.Messaging.Protocols.HpVideo;

namespace Privenex.Domain.Devices
{
    /// <summary>
    /// HP Video output; the test instrument asks it for the values it last received.
    /// </summary>
    public interface IHpVideoOutputDevice
    {
        HpVideoValues GetLastValues();
    }
}
