using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Services;

/// <summary>
/// Provides methods for detecting and retrieving information about devices.
/// </summary>
public interface IDeviceDetectionService
{
    /// <summary>
    /// Asynchronously gets a list of information for available devices.
    /// </summary>
    Task<IReadOnlyList<DeviceInfoDto>> GetAvailableDevicesAsync(DetectionDeviceTypeDto deviceType = DetectionDeviceTypeDto.All);
}
