/*
 * Handles a queued request to test a ZP-500N input connection without saving anything. It checks
 * the input-devices license, maps the payload to a Zp500NInputConfiguration, and looks up the
 * device by a fixed name. It then stops the device if it is running, starts it with the mapped
 * configuration, and stops it again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.ZP500N;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using AutoMapper;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.ZP500N
{
    // ReSharper disable once UnusedMember.Global
    public class TestZp500NInputConnectionHandler :
        IQueueableRequestHandler<TestZp500NInputConnection>
    {
        /// <summary>
        /// Delegate that resolves an input device by name; it is invoked below with the ZP-500N
        /// name.
        /// </summary>
        private readonly InputDeviceLocator _deviceLocator;
        private readonly IMapper _mapper;
        private readonly ILicenseManager _licenseManager;

        public TestZp500NInputConnectionHandler(
            InputDeviceLocator deviceLocator,
            IMapper mapper,
            ILicenseManager licenseManager)
        {
            _deviceLocator = deviceLocator ?? throw new ArgumentNullException(nameof(deviceLocator));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        public async Task Handle(TestZp500NInputConnection request, CancellationToken cancellationToken)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));

            // The license check runs before the device is touched, so an unlicensed request never
            // stops or starts hardware.
            if (!_licenseManager.IsFeatureAvailable(Feature.InputDevices))
                throw new InvalidOperationException("Currently used license does not support input devices.");

            var config = _mapper.Map<Zp500NInputConfiguration>(request.Configuration);

            // Fixed name that selects the ZP-500N device from the locator.
            var device = _deviceLocator("ZP-500N");

            // A running device is stopped first so the start below uses the test configuration
            // from a stopped state.
            if (device.IsRunning) await device.StopAsync().ConfigureAwait(false);

            await device.StartAsync(config).ConfigureAwait(false);
            // The final stop leaves the device stopped after the test, whatever its state was
            // before.
            await device.StopAsync().ConfigureAwait(false);
        }
    }
}
