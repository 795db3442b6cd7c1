/*
 * Tests a thermal input device connection by starting the device registered under this handler's
 * name with a configuration mapped from the request, then stopping it at once. The thermal-device
 * license feature is required. A device that is already running is stopped first, so the test
 * start uses the new configuration.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.PixConnectInput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using AutoMapper;
using Sentinel.Licensing;
using Utility.QueueableRequest;
using Feature = Sentinel.Licensing.Feature;

namespace Privenex.Application.Devices.Commands.PixConnectInput;

public class TestPixConnectInputConnectionHandler : IQueueableRequestHandler<TestPixConnectInputConnection>
{
    public async Task Handle(TestPixConnectInputConnection request, CancellationToken cancellationToken)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Checked before mapping or touching the device, so an unlicensed request has no effect on
        // a running device.
        if (!_licenseManager.IsFeatureAvailable(Feature.ThermalDevice))
        {
            throw new InvalidOperationException("Currently used license does not support thermal devices.");
        }

        var config = _mapper.Map<PixConnectInputConfiguration>(request.Configuration);
        // The locator is a delegate that resolves an input device by its name.
        var inputDevice = _deviceLocator.Invoke("Optris PIX Connect");

        // Stopping a running device lets StartAsync receive the test configuration; afterwards the
        // device stays stopped and is not restarted with its previous configuration.
        if (inputDevice.IsRunning)
        {
            await inputDevice.StopAsync().ConfigureAwait(false);
        }

        // The test passes when StartAsync completes without throwing; an exception from it
        // propagates and the following StopAsync is not reached.
        await inputDevice.StartAsync(config).ConfigureAwait(false);
        await inputDevice.StopAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Each dependency is required, and a null one fails at construction.
    /// </summary>
    public TestPixConnectInputConnectionHandler(InputDeviceLocator deviceLocator, IMapper mapper, ILicenseManager licenseManager)
    {
        _deviceLocator = deviceLocator ?? throw new ArgumentNullException(nameof(deviceLocator));
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
    }

    private readonly InputDeviceLocator _deviceLocator;
    private readonly IMapper _mapper;
    private readonly ILicenseManager _licenseManager;
}
