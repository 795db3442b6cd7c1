namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// How a device is connected: a serial port (<see cref="ComPortDto"/>), a TCP server or a TCP client.
    /// </summary>
    public interface IConnectionOptionsDto
    {
    }
}
