/*
 * Handles the query for the Advantech analog input configuration by loading it through the shared
 * base class, which makes the licence check and falls back to defaults, then mapping the result to
 * a DTO. The returned task is already complete.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.AnalogInput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.AnalogInput
{
  public class
    LoadAdvantechAnalogInputConfigurationHandler :
      LoadAnalogInputConfigurationHandler<AdvantechInputConfiguration>,
      IQueueableRequestHandler<LoadAdvantechAnalogInputConfiguration,
        AdvantechAnalogInputConfigurationDto>
  {
    private readonly IMapper _mapper;

    public LoadAdvantechAnalogInputConfigurationHandler(IRepository<IInputConfiguration> configurationRepository,
      ILicenseManager licenseManager, IMapper mapper)
    : base(configurationRepository, licenseManager)
    {
      _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    /// <summary>
    /// Repository key the base class uses to look up the stored configuration.
    /// </summary>
    protected override string DeviceName => "Analog Input";

    public Task<AdvantechAnalogInputConfigurationDto> Handle(LoadAdvantechAnalogInputConfiguration request,
      CancellationToken cancellationToken)
    {
      var config = LoadConfiguration();
      // Mapping runs on the defaults as well when nothing is stored under the key.
      var dto = _mapper.Map<AdvantechAnalogInputConfigurationDto>(config);
      return Task.FromResult(dto);
    }
  }
}
