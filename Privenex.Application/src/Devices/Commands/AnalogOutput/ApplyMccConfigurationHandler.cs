/*
 * Handles a queued request to apply the stored output configuration to the MCC DAQ device. The
 * inherited ApplyConfigurationHandler logic is reused with a fixed device name and the request's
 * RunDevice flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.AnalogOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.AnalogOutput
{
    // ReSharper disable once UnusedMember.Global
    public class ApplyMccConfigurationHandler : ApplyConfigurationHandler<
        IOutputConfiguration, IOutputChannel>, IQueueableRequestHandler<ApplyMccConfiguration>
    {
        public ApplyMccConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            ISettingsRepository<GeneralSettings> generalSettingsRepository,
            OutputDeviceLocator outputDeviceLocator)
            : base(outputConfigurationRepository,
                generalSettingsRepository,
                s => outputDeviceLocator(s))
        {
        }

        public async Task Handle(
            ApplyMccConfiguration request,
            CancellationToken cancellationToken)
        {
            // The device name passed to the base handler; changing it changes which output device
            // is targeted.
            await Handle("MCC DAQ", request.RunDevice).ConfigureAwait(false);
        }
    }
}
