/*
 * Handles a queued request to apply the stored output configuration to the Advantech DAQ device.
 * All of the work is delegated to the generic ApplyConfigurationHandler base, which receives a
 * fixed device name and the request's RunDevice flag.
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
    public class ApplyAdvantechConfigurationHandler : ApplyConfigurationHandler<
        IOutputConfiguration, IOutputChannel>, IQueueableRequestHandler<ApplyAdvantechConfiguration>
    {
        public ApplyAdvantechConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            ISettingsRepository<GeneralSettings> generalSettingsRepository,
            OutputDeviceLocator outputDeviceLocator)
            : base(outputConfigurationRepository,
                generalSettingsRepository,
                s => outputDeviceLocator(s))
        {
        }

        public async Task Handle(
            ApplyAdvantechConfiguration request,
            CancellationToken cancellationToken)
        {
            // The literal is the device name the base handler receives for this output; RunDevice
            // is forwarded as given.
            await Handle("Advantech DAQ", request.RunDevice).ConfigureAwait(false);
        }
    }
}
