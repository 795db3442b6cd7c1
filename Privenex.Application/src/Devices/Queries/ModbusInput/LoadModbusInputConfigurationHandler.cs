namespace Privenex.Application.Devices.Queries.ModbusInput
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using AutoMapper;

    using Privenex.Domain.Devices.Configurations;
    using Privenex.Domain.Repositories;
    using Privenex.Application.Requests.Devices.Dtos;
    using Privenex.Application.Requests.Devices.Queries.ModbusInput;

    using Sentinel.Licensing;

    using Utility.QueueableRequest;

    using IInputConfiguration = Privenex.Domain.Devices.IInputConfiguration;

    /// <summary>
    /// Implements handling of <see cref="LoadModbusInputConfiguration"/> queries.
    /// </summary>
    public class LoadModbusInputConfigurationHandler : IQueueableRequestHandler<LoadModbusInputConfiguration, ModbusInputConfigurationDto>
    {
        /// <summary>
        /// Input configurations of all device kinds share this repository, keyed by device name.
        /// </summary>
        private readonly IRepository<IInputConfiguration> _configurationRepository;
        private readonly IMapper _mapper;
        private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// Creates a new <see cref="LoadModbusInputConfigurationHandler"/>.
        /// </summary>
        /// <param name="configurationRepository">The modbus input configuration repository.</param>
        /// <param name="mapper">The automapper.</param>
        /// <param name="licenseManager">The license manager.</param>
        public LoadModbusInputConfigurationHandler(
            IRepository<IInputConfiguration> configurationRepository,
            IMapper mapper,
            ILicenseManager licenseManager)
        {
            // Null dependencies are rejected at construction so wiring faults fail early.
            _configurationRepository = configurationRepository
                ?? throw new ArgumentNullException(nameof(configurationRepository));
            _mapper = mapper
                ?? throw new ArgumentNullException(nameof(mapper));
            _licenseManager = licenseManager
                ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        /// <summary>
        /// Handles a <see cref="LoadModbusInputConfiguration"/>.
        /// </summary>
        /// <remarks>
        /// This takes the configuration from the repository and maps it to a data transfer object.
        /// </remarks>
        /// <param name="request">The data of the request.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        /// <returns>Returns the task to be executed.</returns>
        /// <exception cref="InvalidOperationException">Thrown when license conditions are not met.</exception>
        public Task<ModbusInputConfigurationDto> Handle(LoadModbusInputConfiguration request, CancellationToken cancellationToken)
        {
            // The license is checked before any stored data is read, so an unlicensed caller gets
            // an exception, not defaults.
            if (!_licenseManager.IsFeatureAvailable(Feature.DeviceInput))
                throw new InvalidOperationException("Currently used license does not support input devices.");

            // With nothing stored under the key, the default configuration is mapped so the caller
            // always gets a DTO.
            var config = new ModbusInputConfiguration();
            // The key must equal the name used when saving; the cast throws if a different
            // configuration type was stored under it.
            if (_configurationRepository.Contains("Modbus Input"))
                config = (ModbusInputConfiguration)_configurationRepository.Load("Modbus Input");

            // The task is returned already completed; cancellation is not observed.
            return Task.FromResult(_mapper.Map<ModbusInputConfigurationDto>(config));
        }
    }
}
