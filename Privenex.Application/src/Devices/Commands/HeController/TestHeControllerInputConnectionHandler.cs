#region

using System;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Privenex.Application.Requests.Devices.Commands.HeController;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using MediatR;
using Utility.QueueableRequest;

#endregion

namespace Privenex.Application.Devices.Commands.HeController;

/// <summary>
/// Handles the <see cref="TestHeControllerInputConnection"/> request (via the queueable request pipeline).
/// Maps the configuration, locates the input device, and performs a quick start/stop cycle to test the connection.
/// </summary>
public class TestHeControllerInputConnectionHandler : IQueueableRequestHandler<TestHeControllerInputConnection>
{
    private readonly InputDeviceLocator _deviceLocator;
    private readonly IMapper _mapper;

    /// <summary>
    /// Initializes a new instance of the <see cref="TestHeControllerInputConnectionHandler"/> class.
    /// </summary>
    /// <param name="deviceLocator">Delegate to locate input devices by name.</param>
    /// <param name="mapper">Mapper between DTOs and domain models.</param>
    public TestHeControllerInputConnectionHandler(InputDeviceLocator deviceLocator, IMapper mapper)
    {
        _deviceLocator = deviceLocator ?? throw new ArgumentNullException(nameof(deviceLocator));
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    /// <summary>
    /// Handles the test connection request.
    /// </summary>
    /// <param name="request">Contains the configuration to test.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task Handle(TestHeControllerInputConnection request, CancellationToken cancellationToken)
    {
        // Mapping happens first, so a mapping error stops the test before the running device is
        // disturbed.
        var configuration = _mapper.Map<HeControllerInputConfiguration>(request.Configuration);

        // Locate the HE Controller input device and attempt a quick start/stop to validate connectivity
        var inputDevice = _deviceLocator("HE Controller");
        // A running device is stopped first, so StartAsync gets the test configuration. It is not
        // restarted afterwards, so a test leaves the device stopped.
        if (inputDevice.IsRunning)
        {
            await inputDevice.StopAsync().ConfigureAwait(false);
        }

        await inputDevice.StartAsync(configuration).ConfigureAwait(false);
        // If StartAsync throws, this StopAsync is skipped and the exception reaches the caller.
        await inputDevice.StopAsync().ConfigureAwait(false);
    }
}
