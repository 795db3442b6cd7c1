/*
 * Answers a query for the Advantech analog output configuration. It reuses LoadConfiguration from
 * its base class and maps the result to the Advantech DTO with AutoMapper.
 */
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.AnalogOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.AnalogOutput
{
  public class LoadAdvantechConfigurationHandler:
    LoadAnalogConfigurationHandler<AdvantechOutputConfiguration>,
    IQueueableRequestHandler<LoadAdvantechConfiguration, AdvantechAnalogOutputConfigurationDto>
  {
    private readonly IMapper _mapper;

    public LoadAdvantechConfigurationHandler(
      IRepository<IOutputConfiguration> outputConfigurationRepository,
      IMapper mapper) : base(outputConfigurationRepository)
    {
      _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    /// <summary>
    /// Fixed device name this handler gives its base class; the MCC handler supplies its own name
    /// the same way.
    /// </summary>
    protected override string DeviceName => "Advantech DAQ";

    public Task<AdvantechAnalogOutputConfigurationDto> Handle(
      LoadAdvantechConfiguration request, CancellationToken cancellationToken)
    {
      // The request carries nothing used here; the result depends only on what LoadConfiguration
      // returns, which is then mapped to the DTO.
      var configuration = LoadConfiguration();
      return Task.FromResult(_mapper.Map<AdvantechAnalogOutputConfigurationDto>(configuration));
    }
  }
}
