/*
 * Adds a read/write IsActive flag to the partial analog input configuration interface.
 */
namespace Privenex.Application.Requests.Devices.Dtos;

public partial interface IAnalogInputConfigurationDto
{
    bool IsActive { get; set; }
}
