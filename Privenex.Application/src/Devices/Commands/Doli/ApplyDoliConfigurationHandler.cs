/*
 * Applies the stored DOLI output configuration by passing the device name "DOLI" and the request's
 * RunDevice flag to the shared ApplyConfigurationHandler base. The base receives the output
 * configuration repository, the general settings repository and a lambda that forwards a name to
 * the OutputDeviceLocator delegate.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.Doli;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.Doli
{
    public class ApplyDoliConfigurationHandler :
        ApplyConfigurationHandler<IOutputConfiguration, Domain.Devices.Channels.IOutputChannel>,
        IQueueableRequestHandler<ApplyDoliOutputConfiguration>
    {
        public ApplyDoliConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            ISettingsRepository<GeneralSettings> generalSettingsRepository,
            OutputDeviceLocator outputDeviceLocator)
            : base(
                outputConfigurationRepository,
                generalSettingsRepository,
                s => outputDeviceLocator(s))
        {
        }

        public async Task Handle(ApplyDoliOutputConfiguration request, CancellationToken cancellationToken)
        {
            // Only the device name differs from the other apply handlers; the base Handle does the
            // rest.
            await Handle("DOLI", request.RunDevice).ConfigureAwait(false);
        }
    }
}
