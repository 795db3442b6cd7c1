#region

using System;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Domain.Devices.LightControl;
using MediatR;
using Utility.QueueableRequest;

#endregion

namespace Privenex.Application.Devices.Commands.LightControl;

/// <summary>
/// Handles the <see cref="ApplyLightControlConfiguration"/> request (via the queueable request pipeline).
/// Disconnects the device when requested; otherwise maps the provided configuration and
/// connects (or reconnects) the device with the requested settings.
/// </summary>
public class ApplyLightControlConfigurationHandler : IQueueableRequestHandler<ApplyLightControlConfiguration>
{
    private readonly ILightControlDeviceManager _lightControlDeviceManager;
    private readonly IMapper _mapper;

    /// <summary>
    /// Initializes a new instance of the <see cref="ApplyLightControlConfigurationHandler"/> class.
    /// </summary>
    /// <param name="lightControlDeviceManager">Light control device manager.</param>
    /// <param name="mapper">Mapper between DTOs and domain models.</param>
    public ApplyLightControlConfigurationHandler(ILightControlDeviceManager lightControlDeviceManager, IMapper mapper)
    {
        _lightControlDeviceManager = lightControlDeviceManager;
        _mapper = mapper;
    }

    /// <summary>
    /// Handles the apply configuration request.
    /// </summary>
    /// <param name="request">Contains the device index, configuration, and connect option.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task Handle(ApplyLightControlConfiguration request, CancellationToken cancellationToken)
    {
        var deviceIndex = request.DeviceIndex;

        // Validate the device index
        if (deviceIndex < 0 || deviceIndex >= _lightControlDeviceManager.Count)
        {
            throw new IndexOutOfRangeException(nameof(request.DeviceIndex));
        }

        // Disconnecting a device that is not connected is a silent no-op rather than an error.
        if (!request.ConnectDevice)
        {
            if (_lightControlDeviceManager.IsConnected(deviceIndex))
            {
                // Turn off all lights first, then disconnect
                _lightControlDeviceManager.SetState(deviceIndex, false);
                _lightControlDeviceManager.Disconnect(deviceIndex);
            }

            return;
        }

        // Map the incoming configuration and connect with it
        var configuration = _mapper.Map<LightControlConfiguration>(request.Configuration);
        // Connecting an index that is already connected is left to the device manager. This
        // handler does not disconnect first.
        await _lightControlDeviceManager.ConnectAsync(deviceIndex, configuration).ConfigureAwait(false);
    }
}
