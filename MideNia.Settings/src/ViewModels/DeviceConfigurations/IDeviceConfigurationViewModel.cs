/*
 * Change-notifying contract for a device's settings, identified by name and detection type.
 * Implementers load and save asynchronously, answer validity and license support as booleans,
 * expose an active switch and an apply command, and take each new read-only list of detected
 * devices.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Dtos;

namespace MideNia.Settings.ViewModels.DeviceConfigurations
{
    /// <summary>
    /// Settings of one device: loaded, fed the detected devices, validated, applied and saved.
    /// </summary>
    public interface IDeviceConfigurationViewModel : INotifyPropertyChanged
    {
        string DeviceName { get; }

        DetectionDeviceTypeDto DetectionDeviceType { get; }

        bool IsActive { get; set; }

        ICommand ApplyChangesCommand { get; }

        bool IsSupportedByLicense();

        Task Load();

        Task SaveChanges();

        bool Validate();

        void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices);
    }
}
