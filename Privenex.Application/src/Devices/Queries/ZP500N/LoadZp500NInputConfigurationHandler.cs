namespace Privenex.Application.Devices.Queries.ZP500N
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using AutoMapper;

    using Privenex.Domain.Devices.Configurations;
    using Privenex.Domain.Repositories;
    using Privenex.Application.Requests.Devices.Dtos;
    using Privenex.Application.Requests.Devices.Queries.ZP500N;

    using Sentinel.Licensing;

    using Utility.QueueableRequest;

    using IInputConfiguration = Privenex.Domain.Devices.IInputConfiguration;

    /// <summary>
    /// Implements handling of <see cref="LoadZp500NInputConfiguration"/> queries.
    /// </summary>
    public class LoadZp500NInputConfigurationHandler : IQueueableRequestHandler<LoadZp500NInputConfiguration, Zp500NInputConfigurationDto>
    {
        /// <summary>
        /// Input configurations of all device kinds share this repository and are told apart by
        /// their stored name.
        /// </summary>
        private readonly IRepository<IInputConfiguration> _configurationRepository;
        private readonly IMapper _mapper;
        private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// Creates a new <see cref="LoadZp500NInputConfigurationHandler"/>.
        /// </summary>
        /// <param name="configurationRepository">The zp500N input configuration repository.</param>
        /// <param name="mapper">The automapper.</param>
        /// <param name="licenseManager">The license manager.</param>
        public LoadZp500NInputConfigurationHandler(
            IRepository<IInputConfiguration> configurationRepository,
            IMapper mapper,
            ILicenseManager licenseManager)
        {
            // Null dependencies are rejected here so a wrongly wired container fails when the
            // handler is built, not midway through a query.
            _configurationRepository = configurationRepository
                ?? throw new ArgumentNullException(nameof(configurationRepository));
            _mapper = mapper
                ?? throw new ArgumentNullException(nameof(mapper));
            _licenseManager = licenseManager
                ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        /// <summary>
        /// Handles a <see cref="LoadZp500NInputConfiguration"/>.
        /// </summary>
        /// <remarks>
        /// This takes the configuration from the repository and maps it to a data transfer object.
        /// </remarks>
        /// <param name="request">The data of the request.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        /// <returns>Returns the task to be executed.</returns>
        /// <exception cref="InvalidOperationException">Thrown when license conditions are not met.</exception>
        public Task<Zp500NInputConfigurationDto> Handle(LoadZp500NInputConfiguration request, CancellationToken cancellationToken)
        {
            // The license is checked before the repository is touched, so an unlicensed caller
            // never sees stored settings, not even defaults.
            if (!_licenseManager.IsFeatureAvailable(Feature.DeviceInput))
                throw new InvalidOperationException("Currently used license does not support input devices.");

            // A fresh default configuration stands in when nothing is stored under this name, so
            // the caller always gets a DTO rather than null.
            var config = new Zp500NInputConfiguration();
            // The key must match the name used when the configuration was saved; a different
            // spelling silently yields defaults. The cast throws if the stored entry is another
            // configuration type.
            if (_configurationRepository.Contains("ZP-500N"))
                config = (Zp500NInputConfiguration)_configurationRepository.Load("ZP-500N");

            // Mapping runs synchronously; the cancellation token is not consulted.
            return Task.FromResult(_mapper.Map<Zp500NInputConfigurationDto>(config));
        }
    }
}
