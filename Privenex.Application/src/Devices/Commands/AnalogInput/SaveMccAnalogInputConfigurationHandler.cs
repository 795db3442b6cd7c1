/*
 * Handles a queued request to save an MCC analog-input configuration. It rejects a null request or
 * a null payload, maps the payload into an MccInputConfiguration, and passes it to the base
 * SaveConfiguration. That method enforces the input-devices license before storing the
 * configuration. The method completes synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.AnalogInput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.AnalogInput
{
    // ReSharper disable once UnusedMember.Global
    public class SaveMccAnalogInputConfigurationHandler
        : SaveAnalogInputConfigurationHandler, IQueueableRequestHandler<SaveMccAnalogInputConfiguration>
    {
        private readonly IMapper _mapper;

        public SaveMccAnalogInputConfigurationHandler(
            IRepository<IInputConfiguration> configurationRepository,
            ILicenseManager licenseManager,
            IMapper mapper)
            : base(configurationRepository, licenseManager)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public Task Handle(
            SaveMccAnalogInputConfiguration request,
            CancellationToken cancellationToken)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));
            // Checking the payload before mapping makes the exception name the missing
            // Configuration property rather than the request as a whole.
            if (request.Configuration is null) throw new ArgumentNullException("Configuration");

            // The concrete MccInputConfiguration type chosen here decides which input
            // configuration the repository receives.
            var config = _mapper.Map<MccInputConfiguration>(request.Configuration);

            SaveConfiguration(config);

            return Task.CompletedTask;
        }
    }
}
