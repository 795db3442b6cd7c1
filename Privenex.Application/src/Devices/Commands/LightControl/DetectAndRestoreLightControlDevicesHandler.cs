#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Services;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;
using Utils.Common.Extensions;
using Utils.Logger;

#endregion

namespace Privenex.Application.Devices.Commands.LightControl;

/// <summary>
/// Handles the <see cref="DetectAndRestoreLightControlDevices"/> request (via the queueable request pipeline).
/// Detects all connected light control devices, matches them against previously saved configurations
/// by device name, and then persists the resulting configurations to the settings repository. Finally
/// it restores the device manager state by connecting devices that were in use before.
/// </summary>
public class DetectAndRestoreLightControlDevicesHandler : IQueueableRequestHandler<DetectAndRestoreLightControlDevices, int>
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(DetectAndRestoreLightControlDevicesHandler));

    private readonly IDeviceDetectionService _deviceDetectionService;
    private readonly ILightControlDeviceManager _lightControlDeviceManager;
    private readonly ISettingsRepository<LightControlSettings> _settingsRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="DetectAndRestoreLightControlDevicesHandler"/> class.
    /// </summary>
    /// <param name="lightControlDeviceManager">Device manager for light control devices.</param>
    /// <param name="deviceDetectionService">Generic detection service.</param>
    /// <param name="settingsRepository">Repository for light control settings.</param>
    public DetectAndRestoreLightControlDevicesHandler(
        ILightControlDeviceManager lightControlDeviceManager,
        IDeviceDetectionService deviceDetectionService,
        ISettingsRepository<LightControlSettings> settingsRepository)
    {
        _lightControlDeviceManager = lightControlDeviceManager;
        _deviceDetectionService = deviceDetectionService;
        _settingsRepository = settingsRepository;
    }

    /// <summary>
    /// Handles the detect-and-restore request: detects devices, rebuilds configurations, and restores
    /// device manager state.
    /// </summary>
    /// <param name="request">The detect-and-restore request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The number of configured devices after restoration.</returns>
    public async Task<int> Handle(DetectAndRestoreLightControlDevices request, CancellationToken cancellationToken)
    {
        // Detection failures are logged and turned into an empty list, so a failed scan still
        // rebuilds and saves settings. Every saved configuration is then kept with an empty port
        // name.
        var detectedDeviceInfos = await DetectDevicesAsync().ConfigureAwait(false);

        // When no settings file exists, a fresh settings object is used, so the first run builds
        // configurations only from detected devices.
        var settings = _settingsRepository.Exists() ? _settingsRepository.Load() : new LightControlSettings();
        var resultingConfigurations = BuildConfigurations(settings.Configurations, detectedDeviceInfos);
        settings.Configurations = resultingConfigurations;

        // Settings are saved before any connection attempt, so a connect failure during restore
        // does not lose the rebuilt configuration list.
        _settingsRepository.Save(settings);

        await RestoreDeviceManagerAsync(resultingConfigurations).ConfigureAwait(false);

        // The count includes configurations whose device was not found, so it can exceed the
        // number of detected devices.
        return resultingConfigurations.Count;
    }

    /// <summary>
    /// Calls the generic detection service for light control devices, returning an empty list on failure.
    /// </summary>
    /// <returns>Array of detected device information objects (may be empty).</returns>
    private async Task<IReadOnlyList<LightControlDeviceInfoDto>> DetectDevicesAsync()
    {
        try
        {
            var detectedDeviceInfos = await _deviceDetectionService.GetAvailableDevicesAsync(DetectionDeviceTypeDto.LightControl).ConfigureAwait(false);
            return detectedDeviceInfos.Cast<LightControlDeviceInfoDto>().ToArray();
        }
        catch (Exception exception)
        {
            Log.Error("Failed to detect light control devices.", exception);
            return Array.Empty<LightControlDeviceInfoDto>();
        }
    }

    /// <summary>
    /// Rebuilds light control configurations by:
    /// 1) matching previously saved configurations with detected devices (by name and port),
    /// 2) matching remaining saved configurations to any remaining detected devices (by name),
    /// 3) adding any new detected devices that did not match a saved configuration,
    /// 4) keeping the remaining saved configurations with an empty port name.
    /// </summary>
    /// <param name="previousConfigurations">Saved configurations.</param>
    /// <param name="detectedDeviceInfos">Device info objects detected by the detection service.</param>
    /// <returns>List of resulting configurations.</returns>
    private static List<LightControlConfiguration> BuildConfigurations(
        List<LightControlConfiguration> previousConfigurations,
        IReadOnlyCollection<LightControlDeviceInfoDto> detectedDeviceInfos)
    {
        var resultingConfigurations = new List<LightControlConfiguration>();
        var usedDeviceInfos = new List<LightControlDeviceInfoDto>();

        // 1) Try exact match by both device name and port name
        foreach (var config in previousConfigurations)
        {
            // SingleOrDefault throws if two detected devices share both name and port. It assumes
            // name plus port is unique in one scan.
            var match = detectedDeviceInfos.SingleOrDefault(d =>
                d.PortName == config.PortName && d.Name == config.DeviceName);
            if (match != null)
            {
                resultingConfigurations.Add(config);
                usedDeviceInfos.Add(match);
            }
        }

        // Except relies on the equality of the configuration and DTO types. With reference
        // equality it removes exactly the objects matched in step 1.
        var remainingPrevious = previousConfigurations.Except(resultingConfigurations).ToList();
        var remainingDetected = detectedDeviceInfos.Except(usedDeviceInfos).ToList();

        // 2) For the rest, try matching by device name only and update the port name if needed
        foreach (var prev in remainingPrevious.ToList())
        {
            var match = remainingDetected.FirstOrDefault(d => d.Name == prev.DeviceName);
            if (match != null)
            {
                prev.PortName = match.PortName;
                resultingConfigurations.Add(prev);
                usedDeviceInfos.Add(match);
                // Removing the match keeps one detected device from being claimed by two saved
                // configurations with the same name. Example: two saved "A" configurations and one
                // detected "A" leave the second one for step 4.
                remainingDetected.Remove(match);
                remainingPrevious.Remove(prev);
            }
        }

        // 3) Remaining detected devices are new and need a new configuration
        foreach (var d in remainingDetected)
        {
            var newConfig = new LightControlConfiguration
            {
                DeviceName = d.Name,
                PortName = d.PortName,
                TriggerMode = d.TriggerMode.ConvertTo<LightControlTriggerMode>()
            };
            resultingConfigurations.Add(newConfig);
        }

        // 4) Remaining saved configurations do not match any detected device anymore
        foreach (var prev in remainingPrevious)
        {
            // An empty port marks the device as absent. The restore step skips these, and a later
            // scan can match them again by name.
            prev.PortName = string.Empty;
            resultingConfigurations.Add(prev);
        }

        return resultingConfigurations;
    }

    /// <summary>
    /// Restores the device manager populated count to the number of <paramref name="configurations"/> and
    /// connects only to devices that both have a serial port assigned and are configured to start on
    /// application start.
    /// </summary>
    /// <param name="configurations">Final configurations to apply to the device manager.</param>
    private async Task RestoreDeviceManagerAsync(List<LightControlConfiguration> configurations)
    {
        // Removal is repeated until the count is zero rather than trusting a single
        // RemoveAllDevices call.
        while (_lightControlDeviceManager.Count > 0)
        {
            _lightControlDeviceManager.RemoveAllDevices();
        }

        // Device slots are created one per configuration, so the configuration index doubles as
        // the device index used by other handlers.
        _lightControlDeviceManager.PrepareDevices(configurations.Count);

        for (int index = 0; index < configurations.Count; index++)
        {
            var config = configurations[index];
            if (!string.IsNullOrEmpty(config.PortName) && config.RunOnApplicationStart)
            {
                // Each connect is isolated, so one failing port does not stop the remaining
                // devices from connecting.
                try
                {
                    await _lightControlDeviceManager.ConnectAsync(index, config).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    Log.Error($"Start Light Control on port '{config.PortName}' failed.", exception);
                }
            }
        }
    }
}
