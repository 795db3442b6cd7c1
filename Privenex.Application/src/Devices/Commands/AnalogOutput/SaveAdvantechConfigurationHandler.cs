/*
 * Handles a queued request to save an Advantech analog-output configuration. The request payload
 * is mapped into an AdvantechOutputConfiguration and written directly to the output-configuration
 * repository. No license feature is checked on this path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.AnalogOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.AnalogOutput
{
    // ReSharper disable once UnusedMember.Global
    public class SaveAdvantechConfigurationHandler : IQueueableRequestHandler<SaveAdvantechConfiguration>
    {
        /// <summary>
        /// The repository is typed on the output-configuration interface, so the concrete Advantech
        /// configuration is stored through that abstraction.
        /// </summary>
        private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
        private readonly IMapper _mapper;

        public SaveAdvantechConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            IMapper mapper)
        {
            _outputConfigurationRepository = outputConfigurationRepository ??
                                             throw new ArgumentNullException(nameof(outputConfigurationRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public Task Handle(SaveAdvantechConfiguration request, CancellationToken cancellationToken)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));

            // The concrete target type chosen here decides which kind of output configuration the
            // repository receives.
            var config = _mapper.Map<AdvantechOutputConfiguration>(request.Configuration);

            _outputConfigurationRepository.Save(config);

            // Handle is not async, so a mapping or save exception is thrown directly from the call
            // rather than carried inside the returned task.
            return Task.FromResult(0);
        }
    }
}
