using Privenex.Domain.Devices.Resources;
using Automation.BDaq;
using LogManager = Utils.Logger.LogManager;
using ILogger = Utils.Logger.ILogger;

namespace Privenex.Domain.Devices.Devices
{
    /// <summary>
    /// Abstract device info class for base type of Advantech devices.
    /// </summary>
    public abstract class AdvantechDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// C'tor.
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="id">Id</param>
        /// <param name="type">Device Type</param>
        public AdvantechDeviceInfo(string name, int id, DetectionDeviceType type)
            : base(name, type)
        {
            // The driver device index, passed to DeviceInformation when a device is started.
            this.Id = id;
        }
        /// <summary>
        /// Id.
        /// </summary>
        public int Id { get; }
    }
}
