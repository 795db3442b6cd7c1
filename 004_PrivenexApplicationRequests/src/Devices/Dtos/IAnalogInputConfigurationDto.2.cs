namespace Privenex.Application.Requests.Devices.Dtos;

/// <summary>
/// Shared shape for analog input channel settings.
/// </summary>
public interface IAnalogInputConfigurationDto
{
    bool IsActive { get; set; }
    /// <summary>
    /// Null means no device is assigned.
    /// </summary>
    int? DeviceId { get; set; }
}
