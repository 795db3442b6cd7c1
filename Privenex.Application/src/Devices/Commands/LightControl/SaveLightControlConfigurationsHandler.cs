/*
 * Handles a request carrying the complete light control settings. It maps the supplied settings
 * DTO to the domain settings type and saves it as the stored settings in one step.
 */
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Repositories;
using AutoMapper;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.LightControl
{
  public class SaveLightControlConfigurationsHandler:
    IQueueableRequestHandler<SaveLightControlConfigurations>
  {
    private readonly ISettingsRepository<LightControlSettings> _settingsRepository;
    private readonly IMapper _mapper;

    public SaveLightControlConfigurationsHandler(
      ISettingsRepository<LightControlSettings> settingsRepository, 
      IMapper mapper)
    {
      _settingsRepository = settingsRepository
                            ?? throw new ArgumentNullException(nameof(settingsRepository));
      _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public Task Handle(SaveLightControlConfigurations request, CancellationToken cancellationToken)
    {
      if(request == null)
        throw new ArgumentNullException(nameof(request));

      // Only the persisted settings change; the device manager is not involved, so connected light
      // controls are not reconfigured by this request.
      var configuration = _mapper.Map<LightControlSettings>(request.Settings);
      _settingsRepository.Save(configuration);

      return Task.FromResult(0);
    }
  }
}
