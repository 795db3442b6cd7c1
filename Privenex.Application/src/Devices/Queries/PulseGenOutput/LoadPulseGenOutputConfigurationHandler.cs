/*
 * Loads the saved PulseGen output settings from the output configuration repository under the key
 * "PulseGen" and maps them to a PulseGenOutputConfigurationDto with AutoMapper. The running-state
 * query passes this same key to its base handler. When nothing is stored under it, a new
 * PulseGenOutputConfiguration supplies the defaults, so callers always get a DTO. No license check
 * is made here.
 */
namespace Privenex.Application.Devices.Queries.PulseGenOutput
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using AutoMapper;

    using Privenex.Domain.Devices.Configurations;
    using Privenex.Domain.Repositories;
    using Privenex.Application.Requests.Devices.Dtos;
    using Privenex.Application.Requests.Devices.Queries.PulseGenOutput;

    using Utility.QueueableRequest;

    using IOutputConfiguration = Privenex.Domain.Devices.IOutputConfiguration;

    /// <summary>
    /// Implements handling of <see cref="LoadPulseGenOutputConfiguration"/> queries.
    /// </summary>
    public class LoadPulseGenOutputConfigurationHandler : IQueueableRequestHandler<LoadPulseGenOutputConfiguration, PulseGenOutputConfigurationDto>
    {
        /// <summary>
        /// Store of output configurations keyed by name; only the "PulseGen" entry is read.
        /// </summary>
        private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
        private readonly IMapper _mapper;

        /// <summary>
        /// Initializes a new instance of type <see cref="LoadPulseGenOutputConfigurationHandler"/>.
        /// </summary>
        /// <param name="outputConfigurationRepository">Repository for <see cref="IOutputConfiguration"/>s.</param>
        /// <param name="mapper">Mapper.</param>
        public LoadPulseGenOutputConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository, IMapper mapper)
        {
            _outputConfigurationRepository = outputConfigurationRepository;
            _mapper = mapper;
        }

        /// <inheritdoc/>
        public Task<PulseGenOutputConfigurationDto> Handle(LoadPulseGenOutputConfiguration request, CancellationToken cancellationToken)
        {
            var config = new PulseGenOutputConfiguration();
            // Contains guards Load so a missing key keeps the defaults. The direct cast throws
            // InvalidCastException if another configuration type was saved under "PulseGen".
            if (_outputConfigurationRepository.Contains("PulseGen"))
                config = (PulseGenOutputConfiguration)_outputConfigurationRepository.Load("PulseGen");

            // The result is a completed task, since loading and mapping run synchronously.
            return Task.FromResult(_mapper.Map<PulseGenOutputConfigurationDto>(config));
        }
    }
}
