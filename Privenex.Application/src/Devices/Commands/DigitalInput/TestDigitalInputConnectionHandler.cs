/*
 * Tests a digital input configuration without storing it. The request's configuration is mapped to
 * a DigitalInputConfiguration, the device named "Digital Input" is resolved through the
 * InputDeviceLocator delegate, and the device is started with that configuration and then stopped
 * again. A device that is already running is stopped first, so StartAsync always receives a
 * stopped device. Success means both awaited device calls completed without throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.DigitalInput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using AutoMapper;
using MediatR;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.DigitalInput
{
    public class TestDigitalInputConnectionHandler : IQueueableRequestHandler<TestDigitalInputConnection>
    {
        private readonly InputDeviceLocator _deviceLocator;
        private readonly IMapper _mapper;
        private readonly ILicenseManager _licenseManager;

        public TestDigitalInputConnectionHandler(
            InputDeviceLocator deviceLocator,
            IMapper mapper,
            ILicenseManager licenseManager)
        {
            _deviceLocator = deviceLocator ?? throw new ArgumentNullException(nameof(deviceLocator));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        public async Task Handle(TestDigitalInputConnection request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!_licenseManager.IsFeatureAvailable(Feature.InputDevices))
            {
                throw new InvalidOperationException("Currently used license does not support input devices.");
            }

            var config = _mapper.Map<DigitalInputConfiguration>(request.Configuration);
            // The locator delegate is invoked with the device name string, and the device it
            // returns is the one that gets stopped, started and stopped below.
            var inputDevice = _deviceLocator("Digital Input");

            // A running device is stopped before the test start, so its current session is ended
            // and it is not restarted afterwards.
            if (inputDevice.IsRunning)
            {
                await inputDevice.StopAsync().ConfigureAwait(false);
            }

            await inputDevice.StartAsync(config).ConfigureAwait(false);
            // After the test the device is left stopped, even if it had been running before the
            // request. If StartAsync throws, this stop is skipped and the exception goes to the
            // caller.
            await inputDevice.StopAsync().ConfigureAwait(false);
        }
    }
}
