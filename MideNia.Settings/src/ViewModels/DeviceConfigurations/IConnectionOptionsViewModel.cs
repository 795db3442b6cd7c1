using Privenex.Application.Requests.Devices.Dtos;

namespace MideNia.Settings.ViewModels.DeviceConfigurations
{
    /// <summary>
    /// Serial or network connection options of a device, read from and written to its DTO.
    /// </summary>
    public interface IConnectionOptionsViewModel
    {
        IConnectionOptionsDto GetDto();

        void SetDto(IConnectionOptionsDto dto);
    }
}
