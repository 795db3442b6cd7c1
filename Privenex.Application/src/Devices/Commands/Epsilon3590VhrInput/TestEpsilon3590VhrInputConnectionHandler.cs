#region

using System;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Privenex.Application.Requests.Devices.Commands.Epsilon3590VhrInput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using MediatR;
using Sentinel.Licensing;
using Utility.QueueableRequest;

#endregion

namespace Privenex.Application.Devices.Commands.Epsilon3590VhrInput;

/// <summary>
/// Handles the <see cref="TestEpsilon3590VhrInputConnection"/> request (via the queueable request pipeline).
/// Maps the configuration, locates the input device, and performs a quick start/stop cycle to test the connection.
/// </summary>
public class TestEpsilon3590VhrInputConnectionHandler : IQueueableRequestHandler<TestEpsilon3590VhrInputConnection>
{
    private readonly InputDeviceLocator _deviceLocator;
    private readonly ILicenseManager _licenseManager;
    private readonly IMapper _mapper;

    /// <summary>
    /// Initializes a new instance of the <see cref="TestEpsilon3590VhrInputConnectionHandler"/> class.
    /// </summary>
    /// <param name="deviceLocator">Delegate to locate input devices by name.</param>
    /// <param name="mapper">Mapper between DTOs and domain models.</param>
    /// <param name="licenseManager">License manager used to check feature availability.</param>
    public TestEpsilon3590VhrInputConnectionHandler(InputDeviceLocator deviceLocator, IMapper mapper, ILicenseManager licenseManager)
    {
        _deviceLocator = deviceLocator;
        _mapper = mapper;
        _licenseManager = licenseManager;
    }

    /// <summary>
    /// Handles the test connection request.
    /// </summary>
    /// <param name="request">Contains the configuration to test.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task Handle(TestEpsilon3590VhrInputConnection request, CancellationToken cancellationToken)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Unlike the HE Controller test, the connection test also requires the device-input
        // license.
        if (_licenseManager.IsFeatureAvailable(Feature.App_Input_Device) == false)
        {
            throw new InvalidOperationException("Currently used license does not support device input.");
        }

        var configuration = _mapper.Map<Epsilon3590VhrInputConfiguration>(request.Configuration);

        // Locate the Epsilon3590VHR input device and attempt a quick start/stop to validate connectivity
        var inputDevice = _deviceLocator("Epsilon3590VHR");
        // A running device is stopped to free it for the test. It stays stopped after the test.
        if (inputDevice.IsRunning)
        {
            await inputDevice.StopAsync().ConfigureAwait(false);
        }

        // Start and stop form a connectivity probe. A start failure propagates, and the following
        // stop is skipped.
        await inputDevice.StartAsync(configuration).ConfigureAwait(false);
        await inputDevice.StopAsync().ConfigureAwait(false);
    }
}
