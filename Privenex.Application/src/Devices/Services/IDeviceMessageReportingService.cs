/*
 * Declares event registration for arrays of output devices and arrays of input devices.
 */
using Privenex.Domain.Devices;

namespace Privenex.Application.Devices.Services
{
    public interface IDeviceMessageReportingService
    {
        void RegisterEvents(IOutputDevice[] devices);

        void RegisterEvents(IInputDevice[] devices);
    }
}
