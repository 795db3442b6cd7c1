/*
 * Handles a queued request to save a PulseGen output configuration. The request payload is mapped
 * into a PulseGenOutputConfiguration and written to the output-configuration repository. No
 * license feature is checked, and the method completes synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.PulseGenOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.PulseGenOutput
{
    // ReSharper disable once UnusedMember.Global
    public class SavePulseGenOutputConfigurationHandler : IQueueableRequestHandler<SavePulseGenOutputConfiguration>
    {
        private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
        private readonly IMapper _mapper;

        public SavePulseGenOutputConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            IMapper mapper)
        {
            _outputConfigurationRepository = outputConfigurationRepository;
            _mapper = mapper;
        }

        public Task Handle(SavePulseGenOutputConfiguration request, CancellationToken cancellationToken)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));

            // Mapping to the concrete PulseGen type determines which output configuration the
            // repository stores.
            var config = _mapper.Map<PulseGenOutputConfiguration>(request.Configuration);

            // Written through the shared output-configuration repository, the same store the other
            // output save handlers use.
            _outputConfigurationRepository.Save(config);

            // Handle is not async, so any exception from mapping or Save is thrown directly rather
            // than through the returned task.
            return Task.FromResult(0);
        }
    }
}
