/*
 * Returns the DOLI output configuration as a DTO, taken from the entry stored under "DOLI" in the
 * output configuration repository or, when none exists, from a new DoliConfiguration with its
 * defaults.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.Doli;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.Doli
{
  public class
    LoadDoliConfigurationHandler :
      IQueueableRequestHandler<LoadDoliConfiguration, DoliConfigurationDto>
  {
    private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
    private readonly IMapper _mapper;

    public LoadDoliConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository, IMapper mapper)
      {
      _outputConfigurationRepository = outputConfigurationRepository ??
        throw new ArgumentNullException(nameof(outputConfigurationRepository));
      _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public Task<DoliConfigurationDto> Handle(LoadDoliConfiguration request, CancellationToken cancellationToken)
    {
      var config = new DoliConfiguration();
      // Contains guards the Load call, so a missing entry yields defaults instead of a load of an
      // absent key.
      if (_outputConfigurationRepository.Contains("DOLI"))
      {
        // An entry of another configuration type under this key throws InvalidCastException.
        config = (DoliConfiguration)_outputConfigurationRepository.Load("DOLI");
      }

      var dto = _mapper.Map<DoliConfigurationDto>(config);
      return Task.FromResult(dto);
    }
  }
}
