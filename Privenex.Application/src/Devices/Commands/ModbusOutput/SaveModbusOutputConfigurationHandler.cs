/*
 * Maps a queued request's configuration to a ModbusOutputConfiguration with AutoMapper and saves
 * it in the output configuration repository. Unlike the Modbus input save handler, it makes no
 * license check and does not apply the configuration to a device.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.ModbusOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.ModbusOutput;

public class SaveModbusOutputConfigurationHandler : IQueueableRequestHandler<SaveModbusOutputConfiguration>
{
    public Task Handle(SaveModbusOutputConfiguration request, CancellationToken cancellationToken)
    {
        // A null request is rejected before any mapping or saving happens.
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var config = _mapper.Map<ModbusOutputConfiguration>(request.Configuration);
        // Only persists the configuration; a separate apply request pushes it to the device.
        _outputConfigurationRepository.Save(config);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Stores the repository and mapper exactly as given.
    /// </summary>
    public SaveModbusOutputConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository, IMapper mapper)
    {
        _outputConfigurationRepository = outputConfigurationRepository;
        _mapper = mapper;
    }

    private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
    private readonly IMapper _mapper;
}
