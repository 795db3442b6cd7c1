/*
 * Handles a queued request to save an Advantech analog-input configuration. AutoMapper converts
 * the request's Configuration into an AdvantechInputConfiguration, and the inherited
 * SaveConfiguration then runs the null check, the license check and the repository write. The work
 * is synchronous and ends with an already completed task.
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
    public class SaveAdvantechAnalogInputConfigurationHandler : SaveAnalogInputConfigurationHandler,
        IQueueableRequestHandler<SaveAdvantechAnalogInputConfiguration>
    {
        /// <summary>
        /// Used only to convert the request payload into the Advantech-specific domain
        /// configuration before it reaches the base class.
        /// </summary>
        private readonly IMapper _mapper;

        public SaveAdvantechAnalogInputConfigurationHandler(
            IRepository<IInputConfiguration> configurationRepository,
            ILicenseManager licenseManager,
            IMapper mapper)
            : base(configurationRepository, licenseManager)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public Task Handle(SaveAdvantechAnalogInputConfiguration request, CancellationToken cancellationToken)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));

            // Mapping runs before the base call, so a mapping failure is thrown before the license
            // is checked or anything is stored.
            var config = _mapper.Map<AdvantechInputConfiguration>(request.Configuration);

            SaveConfiguration(config);

            return Task.CompletedTask;
        }
    }
}
