/*
 * Returns the Mercury RT output configuration as a DTO. It is loaded from the entry stored under
 * "Mercury RT" in the output configuration repository, or built from a new MercuryRtConfiguration
 * with its defaults when no entry exists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.MercuryRT;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.MercuryRt
{
  public class
    LoadMercuryRtConfigurationHandler :
      IQueueableRequestHandler<LoadMercuryRtConfiguration, MercuryRtConfigurationDto>
  {
    private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
    private readonly IMapper _mapper;

    public LoadMercuryRtConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository,
      IMapper mapper)
    {
      _outputConfigurationRepository = outputConfigurationRepository ??
        throw new ArgumentNullException(nameof(outputConfigurationRepository));
      _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public Task<MercuryRtConfigurationDto> Handle(LoadMercuryRtConfiguration request, CancellationToken cancellationToken)
    {
      var config = new MercuryRtConfiguration();
      // Load is reached only when Contains finds the key, so missing settings give a default DTO
      // rather than a failed lookup.
      if (_outputConfigurationRepository.Contains("Mercury RT"))
      {
        // The stored entry must be a MercuryRtConfiguration; any other type throws
        // InvalidCastException.
        config = (MercuryRtConfiguration)_outputConfigurationRepository.Load("Mercury RT");
      }

      // The DTO is returned in an already completed task.
      var dto = _mapper.Map<MercuryRtConfigurationDto>(config);
      return Task.FromResult(dto);
    }
  }
}
