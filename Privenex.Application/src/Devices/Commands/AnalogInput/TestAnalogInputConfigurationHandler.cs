/*
 * Shared base for the analog-input test handlers. Derived classes supply a device name and a
 * mapped configuration. Handle checks the input-devices license, fetches the device through the
 * locator delegate, and cycles it through start and stop so the configuration is exercised.
 */
using System;
using System.Threading.Tasks;
using Privenex.Domain.Devices;
using Sentinel.Licensing;

namespace Privenex.Application.Devices.Commands.AnalogInput
{
    public abstract class TestAnalogInputConfigurationHandler
    {
        private readonly InputDeviceLocator _deviceLocator;
        private readonly ILicenseManager _licenseManager;

        protected abstract string DeviceName { get; }

        protected TestAnalogInputConfigurationHandler(
            InputDeviceLocator deviceLocator,
            ILicenseManager licenseManager)
        {
            _deviceLocator = deviceLocator;
            _licenseManager = licenseManager;
        }

        protected async Task Handle(IInputConfiguration configuration)
        {
            if (!_licenseManager.IsFeatureAvailable(Feature.InputDevices))
                throw new InvalidOperationException("Currently used license does not support input devices.");

            var device = _deviceLocator(DeviceName);

            // A device that is already running is stopped first, so StartAsync begins from a
            // stopped device with the test configuration.
            if (device.IsRunning) await device.StopAsync().ConfigureAwait(false);

            await device.StartAsync(configuration).ConfigureAwait(false);
            // Stopping right after the start leaves the device stopped when the test ends, even if
            // it was running before the call.
            await device.StopAsync().ConfigureAwait(false);
        }
    }
}
