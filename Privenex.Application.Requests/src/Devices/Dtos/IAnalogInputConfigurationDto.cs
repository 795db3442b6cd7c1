/*
 * Nullable device ID shared by the Advantech and MCC analog input configurations.
 */
namespace Privenex.Application.Requests.Devices.Dtos;

public partial interface IAnalogInputConfigurationDto
{
    int? DeviceId { get; set; }
}
