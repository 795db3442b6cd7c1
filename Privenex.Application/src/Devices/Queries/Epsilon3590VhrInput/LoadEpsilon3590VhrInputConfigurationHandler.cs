namespace Privenex.Application.Devices.Queries.Epsilon3590VhrInput
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Privenex.Application.Requests.Devices.Dtos;
    using Privenex.Application.Requests.Devices.Queries.Epsilon3590VhrInput;
    using Privenex.Domain.Devices.Configurations;
    using Privenex.Domain.Repositories;

    using AutoMapper;

    using Sentinel.Licensing;

    using Utility.QueueableRequest;

    using IInputConfiguration = Privenex.Domain.Devices.IInputConfiguration;

    /// <summary>
    /// Implements handling of <see cref="LoadEpsilon3590VhrInputConfiguration"/> queries.
    /// </summary>
    public class LoadEpsilon3590VhrInputConfigurationHandler :
        IQueueableRequestHandler<LoadEpsilon3590VhrInputConfiguration, Epsilon3590VhrInputConfigurationDto>
    {
        /// <summary>
        /// Input configurations of all device kinds share this repository, keyed by device name.
        /// </summary>
        private readonly IRepository<IInputConfiguration> _configurationRepository;
        private readonly IMapper _mapper;
        private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadEpsilon3590VhrInputConfigurationHandler"/> class.
        /// </summary>
        /// <param name="configurationRepository">Repository for <see cref="IInputConfiguration"/>s.</param>
        /// <param name="mapper">Mapper.</param>
        /// <param name="licenseManager">Interface to license verification.</param>
        public LoadEpsilon3590VhrInputConfigurationHandler(
            IRepository<IInputConfiguration> configurationRepository,
            IMapper mapper,
            ILicenseManager licenseManager)
        {
            // Dependencies are not null checked here, so a missing license manager fails only when
            // the first query is handled.
            _configurationRepository = configurationRepository;
            _mapper = mapper;
            _licenseManager = licenseManager;
        }

        /// <summary>
        /// Handles a <paramref name="request"/>.
        /// </summary>
        /// <param name="request">The request parameters.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        /// <returns>Returns the task to be executed.</returns>
        /// <exception cref="InvalidOperationException">Thrown when license conditions are not met.</exception>
        public Task<Epsilon3590VhrInputConfigurationDto> Handle(
            LoadEpsilon3590VhrInputConfiguration request,
            CancellationToken cancellationToken)
        {
            // This device needs its own license feature rather than the general input feature the
            // other input handlers check.
            if (!_licenseManager.IsFeatureAvailable(Feature.Epsilon3590VhrInput))
            {
                throw new InvalidOperationException(
                    "Currently used license does not support device input.");
            }

            // With nothing stored under the key, the default configuration is mapped so the caller
            // always gets a DTO.
            var config = new Epsilon3590VhrInputConfiguration();
            // The key must equal the name used when saving; the cast throws if a different
            // configuration type was stored under it.
            if (_configurationRepository.Contains("Epsilon3590VHR"))
            {
                config = (Epsilon3590VhrInputConfiguration)_configurationRepository.Load(
                    "Epsilon3590VHR");
            }

            // The task is returned already completed; cancellation is not observed.
            return Task.FromResult(_mapper.Map<Epsilon3590VhrInputConfigurationDto>(config));
        }
    }
}
