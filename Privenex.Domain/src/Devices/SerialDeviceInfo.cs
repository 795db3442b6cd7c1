namespace Privenex.Domain.Devices
{
    /// <summary>
    /// Represents information necessary to identify device connected via serial port.
    /// </summary>
    public abstract class SerialDeviceInfo : DeviceInfo
    {
        protected SerialDeviceInfo(string name, DetectionDeviceType type, string portName)
            : base(name, type)
        {
            // The port name is stored unchecked and may be null.
            this.PortName = portName;
        }


        /// <summary>
        /// Gets the port name.
        /// </summary>
        public string PortName { get; }
    }
}
