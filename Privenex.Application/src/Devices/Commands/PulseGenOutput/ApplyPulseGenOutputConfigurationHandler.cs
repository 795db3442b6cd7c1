/*
 * Handles a queued request to apply the stored output configuration to the PulseGen device. The
 * work is delegated to the generic ApplyConfigurationHandler base, which receives a fixed device
 * name and the request's RunDevice flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.PulseGenOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.PulseGenOutput
{
    // ReSharper disable once UnusedMember.Global
    public class ApplyPulseGenOutputConfigurationHandler : ApplyConfigurationHandler<
        IOutputConfiguration, IOutputChannel>, IQueueableRequestHandler<ApplyPulseGenOutputConfiguration>
    {
        public ApplyPulseGenOutputConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            ISettingsRepository<GeneralSettings> generalSettingsRepository,
            OutputDeviceLocator outputDeviceLocator)
            : base(outputConfigurationRepository,
                generalSettingsRepository,
                s => outputDeviceLocator(s))
        {
        }

        public async Task Handle(
            ApplyPulseGenOutputConfiguration request,
            CancellationToken cancellationToken)
        {
            // The name handed to the base handler, and from there to the locator, to select the
            // PulseGen device.
            await Handle("PulseGen", request.RunDevice).ConfigureAwait(false);
        }
    }
}
