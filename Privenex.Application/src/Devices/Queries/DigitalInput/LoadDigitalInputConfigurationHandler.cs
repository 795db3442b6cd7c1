/*
 * Returns the digital input configuration as a DTO. After the licence check, the configuration
 * stored under "Digital Input" is loaded from the input configuration repository, or a new
 * DigitalInputConfiguration with its defaults is used when none exists. The result is mapped with
 * AutoMapper and returned as an already completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.DigitalInput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.DigitalInput
{
  public class
    LoadDigitalInputConfigurationHandler :
      IQueueableRequestHandler<LoadDigitalInputConfiguration, DigitalInputConfigurationDto>
  {
    private readonly IRepository<IInputConfiguration> _configurationRepository;
    private readonly IMapper _mapper;
    private readonly ILicenseManager _licenseManager;

    /// <summary>
    /// Each dependency is checked here, so a missing one fails at construction rather than on the
    /// first request.
    /// </summary>
    public LoadDigitalInputConfigurationHandler(
      IRepository<IInputConfiguration> configurationRepository,
      IMapper mapper, ILicenseManager licenseManager)
    {
      _configurationRepository = configurationRepository ??
        throw new ArgumentNullException(nameof(configurationRepository));
      _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
      _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
    }

    public Task<DigitalInputConfigurationDto> Handle(LoadDigitalInputConfiguration request,
      CancellationToken cancellationToken)
    {
      // Input devices require the PrivenexInputs licence feature; without it nothing is read from the
      // repository and the call throws.
      if (_licenseManager.IsFeatureAvailable(Feature.PrivenexInputs) == false)
      {
        throw new InvalidOperationException(
          "Currently used license does not support input devices.");
      }

      var config = new DigitalInputConfiguration();
      // The key must match the one the configuration was saved under; Contains is checked first so
      // Load is called only for an existing entry.
      if (_configurationRepository.Contains("Digital Input"))
      {
        // A stored entry that is not a DigitalInputConfiguration throws InvalidCastException.
        config = (DigitalInputConfiguration)_configurationRepository.Load("Digital Input");
      }

      var dto = _mapper.Map<DigitalInputConfigurationDto>(config);
      return Task.FromResult(dto);
    }
  }
}
