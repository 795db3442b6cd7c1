/*
 * Handles a queued request to apply the stored Mercury RT output configuration. It hands the
 * device name and the request's RunDevice value to the shared ApplyConfigurationHandler base.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Commands;
using Privenex.Application.Requests.Devices.Commands.MercuryRt;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Utility.Messaging.Protocols.MercuryRt;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.MercuryRt
{
    public class ApplyMercuryRtConfigurationHandler : ApplyConfigurationHandler<IOutputConfiguration, IOutputChannel>, IQueueableRequestHandler<ApplyMercuryRtConfiguration>
    {
        /// <summary>
        /// The lambda forwards each name lookup to the injected locator. This means the base
        /// resolves devices by name in the same way the other Mercury RT handlers do.
        /// </summary>
        public ApplyMercuryRtConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository, ISettingsRepository<GeneralSettings> generalSettingsRepository, OutputDeviceLocator outputDeviceLocator) : base(outputConfigurationRepository, generalSettingsRepository, s => outputDeviceLocator(s))
        {
        }
        
        public async Task Handle(ApplyMercuryRtConfiguration request, CancellationToken cancellationToken)
        {
            // The name passed here must match the "Mercury RT" string used with the locator in the
            // query handlers. A different spelling would look up a different device name.
            await base.Handle("Mercury RT", request.RunDevice)
                .ConfigureAwait(false);
        }
    }
}
