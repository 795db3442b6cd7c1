/*
 * Immutable description of one input channel: its device-side channel name, a name, and a default
 * description and unit.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public class InputDeviceChannelDto
    {
        /// <summary>
        /// No argument is checked, so any of the four strings may be null or empty.
        /// </summary>
        public InputDeviceChannelDto(string deviceChannelName, string name, string defaultDescription, string defaultUnit)
        {
            DeviceChannelName  = deviceChannelName;
            Name               = name;
            DefaultDescription = defaultDescription;
            DefaultUnit        = defaultUnit;
        }

        public string DeviceChannelName  { get; }

        public string Name               { get; }

        public string DefaultDescription { get; }

        public string DefaultUnit        { get; }
    }
}
