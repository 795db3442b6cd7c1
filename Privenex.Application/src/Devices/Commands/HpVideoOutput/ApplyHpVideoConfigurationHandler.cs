/*
 * Applies the stored HP Video output configuration by passing the device name "HP Video" and the
 * request's RunDevice flag to the shared ApplyConfigurationHandler base. The base receives the
 * output configuration repository, the general settings repository and a lambda that forwards a
 * name to the OutputDeviceLocator delegate. This class only selects the device by name.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.HpVideoOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.HpVideoOutput
{
    public class ApplyHpVideoConfigurationHandler
        : ApplyConfigurationHandler<IOutputConfiguration, Domain.Devices.Channels.IOutputChannel>,
            IQueueableRequestHandler<ApplyHpVideoOutputConfiguration>
    {
        public ApplyHpVideoConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            ISettingsRepository<GeneralSettings> generalSettingsRepository,
            OutputDeviceLocator outputDeviceLocator)
            : base(
                outputConfigurationRepository,
                generalSettingsRepository,
                s => outputDeviceLocator(s))
        {
        }

        public async Task Handle(ApplyHpVideoOutputConfiguration request, CancellationToken cancellationToken)
        {
            // The same "HP Video" name is used by HpVideoRequestValuesHandler to resolve the
            // device.
            await Handle("HP Video", request.RunDevice).ConfigureAwait(false);
        }
    }
}
