/*
 * Loads the saved Modbus output settings from the output configuration repository under the key
 * "Modbus Output" and maps them to a ModbusOutputConfigurationDto with AutoMapper. When nothing is
 * stored under that key, a new ModbusOutputConfiguration supplies the defaults, so the query
 * answers even before anything has been saved. No license check is made, unlike the input
 * configuration queries.
 */
namespace Privenex.Application.Devices.Queries.ModbusOutput
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using AutoMapper;

    using Privenex.Domain.Devices.Configurations;
    using Privenex.Domain.Repositories;
    using Privenex.Application.Requests.Devices.Dtos;
    using Privenex.Application.Requests.Devices.Queries.ModbusOutput;

    using Utility.QueueableRequest;

    using IOutputConfiguration = Privenex.Domain.Devices.IOutputConfiguration;

    /// <summary>
    /// Implements handling of <see cref="LoadModbusOutputConfiguration"/> queries.
    /// </summary>
    public class LoadModbusOutputConfigurationHandler : IQueueableRequestHandler<LoadModbusOutputConfiguration, ModbusOutputConfigurationDto>
    {
        /// <summary>
        /// Store of output configurations told apart by string key; this handler reads only the
        /// "Modbus Output" entry.
        /// </summary>
        private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
        private readonly IMapper _mapper;

        /// <summary>
        /// Initializes a new instance of type <see cref="LoadModbusOutputConfigurationHandler"/>.
        /// </summary>
        /// <param name="outputConfigurationRepository">Repository for <see cref="IOutputConfiguration"/>s.</param>
        /// <param name="mapper">Mapper.</param>
        public LoadModbusOutputConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository, IMapper mapper)
        {
            _outputConfigurationRepository = outputConfigurationRepository;
            _mapper = mapper;
        }

        /// <inheritdoc/>
        public Task<ModbusOutputConfigurationDto> Handle(LoadModbusOutputConfiguration request, CancellationToken cancellationToken)
        {
            var config = new ModbusOutputConfiguration();
            // Contains is checked before Load so a missing key falls back to the defaults. The
            // stored item is cast directly, so an entry of another type under this key throws
            // InvalidCastException.
            if (_outputConfigurationRepository.Contains("Modbus Output"))
                config = (ModbusOutputConfiguration)_outputConfigurationRepository.Load("Modbus Output");

            return Task.FromResult(_mapper.Map<ModbusOutputConfigurationDto>(config));
        }
    }
}
