namespace Privenex.Application.Devices.Queries.PixConnectInput
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Privenex.Application.Requests.Devices.Dtos;
    using Privenex.Application.Requests.Devices.Queries.PixConnectInput;
    using Privenex.Domain.Devices.Configurations;
    using Privenex.Domain.Repositories;

    using AutoMapper;

    using Sentinel.Licensing;

    using Utility.QueueableRequest;

    using IInputConfiguration = Privenex.Domain.Devices.IInputConfiguration;

    /// <summary>
    /// Implements handling of <see cref="LoadPixConnectInputConfiguration"/> queries.
    /// </summary>
    public class LoadPixConnectInputConfigurationHandler :
        IQueueableRequestHandler<LoadPixConnectInputConfiguration, PixConnectInputConfigurationDto>
    {
        /// <summary>
        /// Input configurations of all device kinds share this repository, keyed by device name.
        /// </summary>
        private readonly IRepository<IInputConfiguration> _configurationRepository;
        private readonly IMapper _mapper;
        private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// Initializes a new instance of type <see cref="LoadPixConnectInputConfigurationHandler"/>.
        /// </summary>
        /// <param name="configurationRepository">Repository for <see cref="IInputConfiguration"/>s.</param>
        /// <param name="mapper">Mapper.</param>
        /// <param name="licenseManager">Interface to license verification.</param>
        public LoadPixConnectInputConfigurationHandler(
            IRepository<IInputConfiguration> configurationRepository,
            IMapper mapper,
            ILicenseManager licenseManager)
        {
            // Null dependencies are rejected at construction so wiring faults fail early.
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        /// <summary>
        /// Handles a <see cref="LoadPixConnectInputConfiguration"/>.
        /// </summary>
        /// <param name="request">The request parameters.</param>
        /// <param name="cancellationToken">Cancellation.</param>
        /// <returns>Returns the result of the request.</returns>
        /// <exception cref="InvalidOperationException">Thrown when license conditions are not met.</exception>
        public Task<PixConnectInputConfigurationDto> Handle(LoadPixConnectInputConfiguration request, CancellationToken cancellationToken)
        {
            // This device is gated by the thermal feature, not the general input feature the other
            // input handlers check; the message says thermal to match.
            if (!_licenseManager.IsFeatureAvailable(Feature.Thermal))
                throw new InvalidOperationException("Currently used license does not support thermal devices.");

            // With nothing stored under the key, the default configuration is mapped so the caller
            // always gets a DTO.
            var config = new PixConnectInputConfiguration();
            // The key must equal the name used when saving; another spelling silently yields
            // defaults. The cast throws if a different configuration type was stored under it.
            if (_configurationRepository.Contains("Optris PIX Connect"))
                config = (PixConnectInputConfiguration)_configurationRepository.Load("Optris PIX Connect");

            // The task is returned already completed; cancellation is not observed.
            return Task.FromResult(_mapper.Map<PixConnectInputConfigurationDto>(config));
        }
    }
}
