/*
 * Realtime method file info. Loadability requires all cameras to be connected, and device state is
 * summarised from a list of input and output devices, each of which must have a name.
 */
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos
{
    public class DeviceInfoDto
    {
        public DeviceInfoDto(string deviceName, bool isRunning)
        {
            DeviceName = deviceName ?? throw new System.ArgumentNullException(nameof(deviceName));
            IsRunning = isRunning;
        }

        public string DeviceName { get; }
        public bool IsRunning { get; }
    }

    public class RealtimeMethodFileInfoDto : MethodFileInfoDto
    {
        public RealtimeMethodFileInfoDto(string name, string path, string calibrationName, string unitName)
            : base(name, path, calibrationName, unitName)
        {
        }

        public bool AllCamerasConnected { get; set; }
        public List<DeviceInfoDto> InputOutputDevices { get; } = new List<DeviceInfoDto>();

        /// <summary>
        /// True when at least one device is listed, whether running or not. An empty list also
        /// makes AnyDeviceNotRunning false.
        /// </summary>
        public bool AnyDeviceSelected => InputOutputDevices.Any();
        public bool AnyDeviceNotRunning => InputOutputDevices.Any(od => !od.IsRunning);

        public override bool CanBeLoaded => AllCamerasConnected;

        /// <summary>
        /// Null while the method can be loaded, otherwise the cannot-open message, so text appears
        /// only when loading is blocked.
        /// </summary>
        public string InfoString => CanBeLoaded ? null : Strings.CannotOpenMethod;
        public bool CanPostProcess { get; set; }

        public bool IsAdminLoggedIn { get; set; }

        /// <summary>
        /// Post-processing options show only when both flags are set.
        /// </summary>
        public bool ShowPostProcessingOptions => CanPostProcess && IsAdminLoggedIn;
    }
}
