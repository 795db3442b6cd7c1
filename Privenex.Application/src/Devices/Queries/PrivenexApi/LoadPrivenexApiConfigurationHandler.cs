/*
 * Returns the Privenex API output configuration as a DTO, read from the entry stored under
 * "Privenex API" in the output configuration repository and mapped with AutoMapper. Like the other
 * output configuration handlers, it makes no licence check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.PrivenexApi;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.PrivenexApi
{
  public class
    LoadPrivenexApiConfigurationHandler :
      IQueueableRequestHandler<LoadPrivenexApiConfiguration, PrivenexApiConfigurationDto>
  {
    private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
    private readonly IMapper _mapper;

    /// <summary>
    /// Both dependencies are null-checked here, so a missing registration fails when the handler is
    /// built instead of during a request.
    /// </summary>
    public LoadPrivenexApiConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository,
      IMapper mapper)
    {
      _outputConfigurationRepository = outputConfigurationRepository ??
        throw new ArgumentNullException(nameof(outputConfigurationRepository));
      _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public Task<PrivenexApiConfigurationDto> Handle(LoadPrivenexApiConfiguration request, CancellationToken cancellationToken)
    {
      // Defaults are used when no configuration is stored under "Privenex API", so a DTO is always
      // returned.
      var config = new PrivenexApiConfiguration();
      if (_outputConfigurationRepository.Contains("Privenex API"))
      {
        // The cast assumes the stored entry is an PrivenexApiConfiguration; any other type throws
        // InvalidCastException.
        config = (PrivenexApiConfiguration)_outputConfigurationRepository.Load("Privenex API");
      }

      // The mapped DTO is returned in an already completed task; the request's contents and the
      // cancellation token are not used.
      var dto = _mapper.Map<PrivenexApiConfigurationDto>(config);
      return Task.FromResult(dto);
    }
  }
}
