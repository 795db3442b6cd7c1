/*
 * Runs the start-up pass for output devices and light controls, collecting one message per failure
 * instead of stopping at the first. Output devices whose stored configuration has
 * RunOnApplicationStart set are started one after another. Then the light control devices are
 * rebuilt in the device manager from the stored settings, and those marked the same way are
 * connected. Finally the application is told the start-up task has finished. The returned strings
 * are the failures, each prefixed with the configuration name or with Light Control.
 */
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using AutoMapper;
using MediatR;
using System;
using System.Collections.Generic;
using Utils.Logger;
using Privenex.Services.Accounts;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands
{
  public class StartActiveOutputDevicesAndLightsHandler:
  IQueueableRequestHandler<StartActiveOutputDevicesAndLights, IEnumerable<string>>
  {
    private static readonly ILogger Log = LogManager.GetLogger(typeof(StartActiveOutputDevicesAndLightsHandler));

    private readonly IDomainApp _app;
    private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
    private readonly OutputDeviceLocator _outputDeviceLocator;
    private readonly ISettingsRepository<LightControlSettings> _lightSettingsRepository;
    private readonly ISettingsRepository<GeneralSettings> _generalSettingsRepository;
    private readonly ILightControlDeviceManager _lightControlDeviceManager;

    public StartActiveOutputDevicesAndLightsHandler(
      IDomainApp app,
      IRepository<IOutputConfiguration> outputConfigurationRepository,
      OutputDeviceLocator outputDeviceLocator, 
      ISettingsRepository<LightControlSettings> lightSettingsRepository, 
      ISettingsRepository<GeneralSettings> generalSettingsRepository, 
      ILightControlDeviceManager lightControlDeviceManager)
    {
      _app = app ?? throw new ArgumentNullException(nameof(app));
      _outputConfigurationRepository = outputConfigurationRepository ?? throw new ArgumentNullException(nameof(outputConfigurationRepository));
      _outputDeviceLocator = outputDeviceLocator ?? throw new ArgumentNullException(nameof(outputDeviceLocator));
      _lightSettingsRepository = lightSettingsRepository ?? throw new ArgumentNullException(nameof(lightSettingsRepository));
      _generalSettingsRepository = generalSettingsRepository; 
      _lightControlDeviceManager = lightControlDeviceManager ?? throw new ArgumentNullException(nameof(lightControlDeviceManager));
    }

    /// <summary>
    /// Both steps append to one shared error list; an empty result means no caught start attempt
    /// threw.
    /// </summary>
    public async Task<IEnumerable<string>> Handle(
      StartActiveOutputDevicesAndLights request,
      CancellationToken cancellationToken)
    {
      var errors = new List<string>();

      // Missing general settings fall back to defaults, so verbose logging then follows the
      // default GeneralSettings value.
      var generalSettings = _generalSettingsRepository.TryLoad() ?? new GeneralSettings();

      await StartOutputDevices(generalSettings.VerboseLogging, errors).ConfigureAwait(false);
      StartLightControl(errors);

      // The completion flag is set even when errors were collected; only an exception escaping
      // both steps, for example from FindAll or a Load outside the try blocks, skips it.
      _app.SetStartActiveOutputDevicesTaskCompleted();

      return errors;
    }

    private async Task StartOutputDevices(bool verboseLogging, List<string> errors)
    {
      var names = _outputConfigurationRepository.FindAll();
      foreach (var configurationName in names)
      {
        // Each name from FindAll is checked again with Contains before loading; a name that fails
        // the check is skipped without an error entry.
        if (_outputConfigurationRepository.Contains(configurationName) == false)
          continue;

        // Each device is loaded and started in its own try, so one failing configuration does not
        // prevent the remaining ones from starting.
        try
        {
          var storedConfiguration = _outputConfigurationRepository.Load(configurationName);
          // Configurations not marked for start-up are left untouched and add no error.
          if (storedConfiguration.RunOnApplicationStart == false)
            continue;

          var outputDevice = _outputDeviceLocator.Invoke(configurationName);
          outputDevice.SetVerboseLogging(verboseLogging);

          await outputDevice.StartAsync(storedConfiguration).ConfigureAwait(false);
        }
        catch (Exception exc)
        {
          // For example, a configuration named AO1 failing with the message Port busy is reported
          // as "[AO1]: Port busy".
          Log.Error($"Start of {configurationName} failed.", exc);
          errors.Add($"[{configurationName}]: {exc.Message}");
        }
      }
    }

    /// <summary>
    /// Rebuilds the manager's devices from the stored list, calling AddDevice once per
    /// configuration in list order so that device i matches configuration i.
    /// </summary>
    private void StartLightControl(List<string> errors)
    {
      // Without stored light settings no devices are added and nothing is reported.
      if (_lightSettingsRepository.Exists() == false)
        return;

      var settings = _lightSettingsRepository.Load();

      for (var i = 0; i < settings.Configurations.Count; i++)
      {
        var configuration = settings.Configurations[i];
        // The device is added before the try and regardless of RunOnApplicationStart, so the
        // manager holds a device for each configuration even when connecting fails.
        _lightControlDeviceManager.AddDevice();

        try
        {
          if (configuration.RunOnApplicationStart)
          {
            var device = _lightControlDeviceManager.Get(i);
            device.Connect(configuration);
          }
        }
        catch (Exception exc)
        {
          // A failed connect is recorded under the Light Control prefix and the loop continues
          // with the next configuration.
          Log.Error("Start Light Control failed. Light Control is disabled.");
          errors.Add($"[Light Control]: {exc.Message}");
        }
      }
    }
  }
}
