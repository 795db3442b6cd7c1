/*
 * Applies the stored digital output configuration by passing the device name "Digital Output" and
 * the request's RunDevice flag to the shared ApplyConfigurationHandler base. The base receives the
 * output configuration repository, the general settings repository and a lambda that forwards a
 * name to the OutputDeviceLocator delegate. This class only selects the device by name.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.DigitalOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.DigitalOutput
{
    public class ApplyDigitalOutputConfigurationHandler :
        ApplyConfigurationHandler<IOutputConfiguration, Domain.Devices.Channels.IOutputChannel>,
        IQueueableRequestHandler<ApplyDigitalOutputConfiguration>
    {
        public ApplyDigitalOutputConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            ISettingsRepository<GeneralSettings> generalSettingsRepository,
            OutputDeviceLocator outputDeviceLocator)
            : base(
                outputConfigurationRepository,
                generalSettingsRepository,
                s => outputDeviceLocator(s))
        {
        }

        public async Task Handle(ApplyDigitalOutputConfiguration request, CancellationToken cancellationToken)
        {
            // All of the apply work happens in the base Handle; this overload only supplies the
            // fixed device name and the request's RunDevice flag.
            await Handle("Digital Output", request.RunDevice).ConfigureAwait(false);
        }
    }
}
