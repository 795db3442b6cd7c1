/*
 * Shared base for handlers that re-apply a stored device configuration. It resolves the device by
 * name through the injected locator and pushes the current verbose-logging setting to it. It then
 * stops the device if running, reloads its configuration from the repository and, when asked,
 * starts it again with that configuration.
 */
using Privenex.Domain;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Privenex.Services.Accounts;
using GalriNor.Types.Pictures;
using MediatR;
using Sentinel.Licensing;
using System;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Privenex.Application.Requests.Devices.Commands;

namespace Privenex.Application.Devices.Commands
{
  public abstract class ApplyConfigurationHandler<TConfiguration> where TConfiguration : class, IDeviceConfiguration
  {
    private readonly IRepository<TConfiguration> _outputConfigurationRepository;
    private readonly ISettingsRepository<GeneralSettings> _generalSettingsRepository;
    private readonly Func<string, IIoDevice<TConfiguration>> _deviceLocator;

    protected ApplyConfigurationHandler(
      IRepository<TConfiguration> outputConfigurationRepository, 
      ISettingsRepository<GeneralSettings> generalSettingsRepository, 
      Func<string, IIoDevice<TConfiguration>> deviceLocator)
    {
      _outputConfigurationRepository = outputConfigurationRepository;
      _generalSettingsRepository = generalSettingsRepository;
      _deviceLocator = deviceLocator;
    }

    protected async Task Handle(string outputDeviceName, bool runDevice)
    {
      var outputDevice = _deviceLocator.Invoke(outputDeviceName);

      // When no general settings are stored, a default-constructed instance is used, so the
      // handler still works before settings were ever saved.
      var generalSettings = _generalSettingsRepository.TryLoad() ?? new GeneralSettings();
      outputDevice.SetVerboseLogging(generalSettings.VerboseLogging);

      // Stopping first means the start below always begins from a stopped device; when runDevice
      // is false the handler therefore just turns the device off.
      if (outputDevice.IsRunning)
        await outputDevice.StopAsync().ConfigureAwait(false);

      // The configuration is read by device name from the repository rather than taken from the
      // caller, so the device starts with whatever was last saved.
      var storedConfiguration = _outputConfigurationRepository.Load(outputDeviceName);

      if(runDevice)
        await outputDevice.StartAsync(storedConfiguration);
    }
  }
}
