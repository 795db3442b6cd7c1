/*
 * Returns the HP video output configuration as a DTO. It is loaded from the entry stored under "HP
 * Video" in the output configuration repository, or built from a new HpVideoConfiguration with
 * defaults when nothing is stored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.HpVideoOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.HpVideoOutput
{
  public class
    LoadHpVideoConfigurationHandler :
      IQueueableRequestHandler<LoadHpVideoConfiguration, HpVideoConfigurationDto>
  {
    private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
    private readonly IMapper _mapper;

    public LoadHpVideoConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository,
      IMapper mapper)
    {
      _outputConfigurationRepository = outputConfigurationRepository ??
        throw new ArgumentNullException(nameof(outputConfigurationRepository));
      _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public Task<HpVideoConfigurationDto> Handle(LoadHpVideoConfiguration request, CancellationToken cancellationToken)
    {
      var config = new HpVideoConfiguration();
      // Load runs only when Contains finds the key, so a first run without stored settings still
      // returns a DTO.
      if (_outputConfigurationRepository.Contains("HP Video"))
      {
        // The stored entry must be an HpVideoConfiguration; any other type throws
        // InvalidCastException.
        config = (HpVideoConfiguration)_outputConfigurationRepository.Load("HP Video");
      }

      var dto = _mapper.Map<HpVideoConfigurationDto>(config);
      return Task.FromResult(dto);
    }
  }
}
