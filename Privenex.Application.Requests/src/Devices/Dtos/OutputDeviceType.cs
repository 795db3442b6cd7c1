/*
 * Distinguishes analog, digital and incremental output devices, implicitly numbered 0 to 2.
 */
namespace Privenex.Application.Requests.Devices.Dtos;

public enum OutputDeviceType
{
    Analog,
    Digital,
    Incremental
}
