/*
 * Returns the digital output configuration as a DTO: the entry stored under "Digital Output" in
 * the output configuration repository, or a new DigitalOutputConfiguration with defaults when none
 * is stored. Unlike the input configuration handlers, no licence check is made here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.DigitalOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.DigitalOutput
{
  public class
    LoadDigitalOutputConfigurationHandler :
      IQueueableRequestHandler<LoadDigitalOutputConfiguration, DigitalOutputConfigurationDto>
  {
    private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
    private readonly IMapper _mapper;

    public LoadDigitalOutputConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository,
      IMapper mapper)
    {
      _outputConfigurationRepository = outputConfigurationRepository ??
        throw new ArgumentNullException(nameof(outputConfigurationRepository));
      _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public Task<DigitalOutputConfigurationDto> Handle(LoadDigitalOutputConfiguration request,
      CancellationToken cancellationToken)
    {
      var config = new DigitalOutputConfiguration();
      if (_outputConfigurationRepository.Contains("Digital Output"))
      {
        // The stored entry must be a DigitalOutputConfiguration, otherwise the cast throws
        // InvalidCastException.
        config = (DigitalOutputConfiguration)_outputConfigurationRepository.Load("Digital Output");
      }

      // The mapped DTO is wrapped in an already completed task; nothing runs asynchronously.
      var dto = _mapper.Map<DigitalOutputConfigurationDto>(config);
      return Task.FromResult(dto);
    }
  }
}
