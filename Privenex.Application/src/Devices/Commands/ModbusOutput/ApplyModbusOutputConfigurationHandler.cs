/*
 * Applies the stored output configuration to the device named "Modbus Output". It delegates to the
 * generic ApplyConfigurationHandler with that name and the request's RunDevice flag.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.ModbusOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.ModbusOutput;

public class ApplyModbusOutputConfigurationHandler
    : ApplyConfigurationHandler<IOutputConfiguration, IOutputChannel>,
        IQueueableRequestHandler<ApplyModbusOutputConfiguration>
{
    public async Task Handle(ApplyModbusOutputConfiguration request, CancellationToken cancellationToken)
    {
        // The device is chosen only by this name; the request contributes just the RunDevice flag.
        await base.Handle("Modbus Output", request.RunDevice).ConfigureAwait(false);
    }

    /// <summary>
    /// The lambda adapts the OutputDeviceLocator delegate to the name-to-device function type that
    /// the base constructor takes.
    /// </summary>
    public ApplyModbusOutputConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository,
        ISettingsRepository<GeneralSettings> generalSettingsRepository, OutputDeviceLocator outputDeviceLocator)
        : base(outputConfigurationRepository, generalSettingsRepository, s => outputDeviceLocator.Invoke(s))
    {
    }
}
