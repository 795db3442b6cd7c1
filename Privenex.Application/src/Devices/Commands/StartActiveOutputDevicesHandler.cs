/*
 * Starts every stored output device whose configuration asks to run on application start, and
 * returns the error messages collected along the way. Handle loads the general settings for the
 * verbose logging flag, StartOutputDevices walks the configuration names from the repository, and
 * each device is resolved by name through the OutputDeviceLocator delegate. Failures are caught
 * per device, so one failing device does not stop the others. After all attempts the app is told
 * that the start task has completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using MediatR;
using Utility.QueueableRequest;
using ILogger = Utils.Logger.ILogger;
using LogManager = Utils.Logger.LogManager;

namespace Privenex.Application.Devices.Commands
{
    public class
        StartActiveOutputDevicesHandler : IQueueableRequestHandler<StartActiveOutputDevices, IReadOnlyList<string>>
    {
        private readonly IDomainApp _app;
        private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
        private readonly OutputDeviceLocator _outputDeviceLocator;
        private readonly ISettingsRepository<GeneralSettings> _generalSettingsRepository;

        public StartActiveOutputDevicesHandler(
            IDomainApp app,
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            OutputDeviceLocator outputDeviceLocator,
            ISettingsRepository<GeneralSettings> generalSettingsRepository)
        {
            _app = app;
            _outputConfigurationRepository = outputConfigurationRepository;
            _outputDeviceLocator = outputDeviceLocator;
            _generalSettingsRepository = generalSettingsRepository;
        }

        public async Task<IReadOnlyList<string>> Handle(StartActiveOutputDevices request, CancellationToken cancellationToken)
        {
            var errors = new List<string>();
            // TryLoad may give null when no settings are stored; the fallback is a fresh
            // GeneralSettings, which supplies the default VerboseLogging value.
            var generalSettings = _generalSettingsRepository.TryLoad() ?? new GeneralSettings();
            
            await StartOutputDevices(generalSettings.VerboseLogging, errors).ConfigureAwait(false);

            // This runs after every device has been tried, including when some of them failed, so
            // the completion signal does not depend on success.
            _app.SetStartActiveOutputDevicesTaskCompleted();

            // An empty list means no device threw. For example, if "DOLI" fails with the message
            // "timeout", the result holds "[DOLI]: timeout".
            return errors;
        }

        private static readonly ILogger Log = LogManager.GetLogger(typeof(StartActiveOutputDevicesHandler));

        private async Task StartOutputDevices(bool verboseLogging, List<string> errors)
        {
            // FindAll yields the configuration names; each one is used both as the repository key
            // and as the device name for the locator.
            var outputDeviceNames = _outputConfigurationRepository.FindAll();

            foreach (var name in outputDeviceNames)
            {
                // Names for which Contains is false are skipped silently and add no error.
                if (_outputConfigurationRepository.Contains(name))
                {
                    try
                    {
                        var configuration = _outputConfigurationRepository.Load(name);

                        // Configurations not marked RunOnApplicationStart are skipped inside the
                        // try block, so they produce no error entry.
                        if (!configuration.RunOnApplicationStart)
                        {
                            continue;
                        }

                        var outputDevice = _outputDeviceLocator(name);
                        // Verbose logging is set before StartAsync, so the start itself already
                        // uses the chosen logging level.
                        outputDevice.SetVerboseLogging(verboseLogging);
                        await outputDevice.StartAsync(configuration).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Start of {name} failed.", ex);

                        // Each failure is logged with its exception and also recorded as "[name]:
                        // message" for the caller, one entry per failed device.
                        errors.Add($"[{name}]: {ex.Message}");
                    }
                }
            }
        }
    }
}
