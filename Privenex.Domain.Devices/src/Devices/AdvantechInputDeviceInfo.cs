using Automation.BDaq;
using Privenex.Domain.Devices.Resources;
using LogManager = Utils.Logger.LogManager;
using ILogger = Utils.Logger.ILogger;

#nullable enable

namespace Privenex.Domain.Devices.Devices
{
    /// <summary>
    /// Device info class for analog input devices (Advantech DAQ).
    /// </summary>
    public class AdvantechInputDeviceInfo : AdvantechDeviceInfo
    {
        /// <summary>
        /// C'tor.
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="id">Id</param>
        public AdvantechInputDeviceInfo(string name, int id) 
            : base(name, id, DetectionDeviceType.AdvantechInput)
        {
        }
    }
}
