/*
 * Handles replacement of a single light control's configuration. It checks the index against the
 * device manager, maps the DTO to a domain configuration and disconnects the device at that index.
 * It reconnects the device with the new configuration if the request asks for it, then writes the
 * configuration into the stored settings at the same position.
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
  public class UpdateLightControlConfigurationHandler:
    IQueueableRequestHandler<UpdateLightControlConfiguration>
  {
    private readonly ILightControlDeviceManager _lightControlDeviceManger;
    private readonly IMapper _mapper;
    private readonly ISettingsRepository<LightControlSettings> _settingsRepository;

    public UpdateLightControlConfigurationHandler(
      ILightControlDeviceManager lightControlDeviceManger,
      IMapper mapper,
      ISettingsRepository<LightControlSettings> settingsRepository)
    {
      _lightControlDeviceManger = lightControlDeviceManger;
      _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
      _settingsRepository = settingsRepository
                            ?? throw new ArgumentNullException(nameof(settingsRepository));
    }

    public Task Handle(UpdateLightControlConfiguration request, CancellationToken cancellationToken)
    {
      if(request == null)
        throw new ArgumentNullException(nameof(request));

      // The index is checked against the device count, not the stored list; the same value then
      // indexes the stored configurations below, relying on both staying aligned.
      if(request.DeviceIndex < 0
        || request.DeviceIndex >= _lightControlDeviceManger.Count)
        throw new IndexOutOfRangeException(nameof(request.DeviceIndex));

      var configuration = _mapper.Map<LightControlConfiguration>(request.Configuration);

      var device = _lightControlDeviceManger.Get(request.DeviceIndex);

      // Disconnecting first means the device always ends either freshly connected with the new
      // configuration or disconnected when ConnectDevice is false.
      if(device.IsConnected)
        device.Disconnect();

      // Connecting happens before saving, so if Connect throws, the new configuration is not
      // persisted.
      if (request.ConnectDevice)
        device.Connect(configuration);

      var settings = _settingsRepository.Load();
      // The entry at that index is overwritten, not appended, so the number of stored
      // configurations stays the same.
      settings.Configurations[request.DeviceIndex] = configuration;
      _settingsRepository.Save(settings);

      return Task.FromResult(0);
    }
  }
}
