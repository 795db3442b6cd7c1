/*
 * Handles a request to add a light control. It appends a new default configuration to the stored
 * light control settings and saves them. It then registers a matching device with the device
 * manager and returns the new configuration as a DTO that also lists the serial ports present at
 * that moment.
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
using Privenex.Application.Requests.Devices.Dtos;
using System.IO.Ports;

namespace Privenex.Application.Devices.Commands.LightControl
{
  public class CreateLightControlHandler:
    IQueueableRequestHandler<CreateLightControl, LightControlConfigurationDto>
  {
    private readonly ISettingsRepository<LightControlSettings> _settingsRepository;
    private readonly ILightControlDeviceManager _lightControlDeviceManager;
    private readonly IMapper _mapper;

    public CreateLightControlHandler(
      ISettingsRepository<LightControlSettings> repository,
      ILightControlDeviceManager lightControlDeviceManager,
      IMapper mapper)
    {
      _settingsRepository = repository
                            ?? throw new ArgumentNullException(nameof(repository));

      _lightControlDeviceManager = lightControlDeviceManager
                                   ?? throw new ArgumentNullException(nameof(lightControlDeviceManager));

      _mapper = mapper;
    }

    public Task<LightControlConfigurationDto> Handle(CreateLightControl request, CancellationToken cancellationToken)
    {
      // With no stored settings a fresh settings object is used, so the first created light
      // control starts the list.
      var settings = _settingsRepository.TryLoad()
                     ?? new LightControlSettings();

      var configuration = new LightControlConfiguration();
      settings.Configurations.Add(configuration);
      _settingsRepository.Save(settings);

      // One device is added per appended configuration, so position i in the stored list and
      // device i in the manager refer to the same light control, which the update, remove and
      // start-up handlers index by.
      _lightControlDeviceManager.AddDevice();

      var dto = _mapper.Map<LightControlConfigurationDto>(configuration);
      // Port names come from SerialPort.GetPortNames at request time, so the DTO shows the ports
      // currently present on the machine, not stored ones.
      dto.PortNames = SerialPort.GetPortNames();
      return Task.FromResult(dto);
    }
  }
}
