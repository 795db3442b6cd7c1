/*
 * Handles removal of one light control by its list position. It validates the index against the
 * persisted configurations, removes that entry and saves the settings. It then removes the device
 * at the same index from the device manager, but only if the manager has a device there.
 */
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Repositories;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.LightControl
{
  public class RemoveLightControlHandler:
    IQueueableRequestHandler<RemoveLightControl>
  {
    private readonly ISettingsRepository<LightControlSettings> _settingsRepository;
    private readonly ILightControlDeviceManager _lightControlDeviceManager;

    public RemoveLightControlHandler(
      ISettingsRepository<LightControlSettings> settingsRepository, 
      ILightControlDeviceManager lightControlDeviceManager)
    {
      _settingsRepository = settingsRepository
                            ?? throw new ArgumentNullException(nameof(settingsRepository));

      _lightControlDeviceManager = lightControlDeviceManager
                                   ?? throw new ArgumentNullException(nameof(lightControlDeviceManager));
    }

    public Task Handle(RemoveLightControl request, CancellationToken cancellationToken)
    {
      if(request == null)
        throw new ArgumentNullException(nameof(request));

      // Removal requires persisted settings; with none stored the request fails instead of
      // treating it as an empty list.
      if(_settingsRepository.Exists() == false)
        throw new InvalidOperationException("Configuration is not stored in repository.");

      var settings = _settingsRepository.Load();

      // The index is checked against the stored configurations, which may outnumber the connected
      // devices.
      if(request.Index < 0
        || request.Index >= settings.Configurations.Count)
        throw new IndexOutOfRangeException(nameof(request.Index));

      // RemoveAt shifts every later configuration down by one, so their indexes change after this
      // call.
      settings.Configurations.RemoveAt(request.Index);
      _settingsRepository.Save(settings);

      // Only an existing device at that index is removed; for example, with three stored
      // configurations but two devices, removing index 2 changes the stored list alone.
      if(request.Index < _lightControlDeviceManager.Count)
        _lightControlDeviceManager.RemoveDevice(request.Index);

      // All work here is synchronous, so an already completed task is returned.
      return Task.FromResult(0);
    }
  }
}
