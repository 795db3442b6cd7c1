using System.Threading.Tasks;
using MideNia.Common.Controls.ViewModel;

namespace MideNia.Common.Devices
{
    /// <summary>
    /// The light, synchronization and auto shutter switches shared by the camera pages.
    /// </summary>
    public interface IDeviceControlViewModel : IActivatableViewModel
    {
        bool IsSynchronizationControlAvailable { get; set; }
        bool IsSynchronizationActive { get; set; }
        bool IsAutoShutterControlAvailable { get; set; }
        bool IsAutoShutterEnabled { get; set; }
        Task UpdateStateFromDomainAsync(string methodId, bool isReadOnly);
        Task<bool> EnableCameraSynchronizationAsync();
    }
}
