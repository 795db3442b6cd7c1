namespace Privenex.Domain.Devices
{
    /// <summary>
    /// Represents simple Device identification.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfo"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        protected DeviceInfo(string name, DetectionDeviceType type)
        {
            // Name and type are stored unchecked; either may be null or default.
            this.Name = name;
            this.Type = type;
        }

        /// <summary>
        /// Gets the device Name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The detection type given at construction; fixed for the lifetime of the instance.
        /// </summary>
        public DetectionDeviceType Type { get; }
    }
}
