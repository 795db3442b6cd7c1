/*
 * Handles a queued request to apply the stored output configuration to the Privenex API output
 * device. Everything is delegated to the generic ApplyConfigurationHandler base, which receives a
 * fixed device name and the request's RunDevice flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.PrivenexApi;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.PrivenexApi
{
    // ReSharper disable once UnusedMember.Global
    public class ApplyPrivenexApiConfigurationHandler : ApplyConfigurationHandler<
        IOutputConfiguration, IOutputChannel>, IQueueableRequestHandler<ApplyPrivenexApiConfiguration>
    {
        public ApplyPrivenexApiConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            ISettingsRepository<GeneralSettings> generalSettingsRepository,
            OutputDeviceLocator outputDeviceLocator)
            : base(outputConfigurationRepository,
                generalSettingsRepository,
                s => outputDeviceLocator(s))
        {
        }

        public async Task Handle(
            ApplyPrivenexApiConfiguration request,
            CancellationToken cancellationToken)
        {
            // This device name is what the base handler passes on to the locator, so it must match
            // the name that resolves the API output device.
            await Handle("Privenex API", request.RunDevice).ConfigureAwait(false);
        }
    }
}
