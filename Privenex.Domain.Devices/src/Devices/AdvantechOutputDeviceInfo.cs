using Privenex.Domain.Devices.Resources;
using Automation.BDaq;
using LogManager = Utils.Logger.LogManager;
using ILogger = Utils.Logger.ILogger;

#nullable enable

namespace Privenex.Domain.Devices.Devices
{
    /// <summary>
    /// Device info class for analog output devices (Advantech DAQ).
    /// </summary>
    public class AdvantechOutputDeviceInfo : AdvantechDeviceInfo
    {
        /// <summary>
        /// C'tor.
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="id">Id</param>
        public AdvantechOutputDeviceInfo(string name, int id) 
            : base(name, id, DetectionDeviceType.AdvantechOutput)
        {
        }
    }
}
