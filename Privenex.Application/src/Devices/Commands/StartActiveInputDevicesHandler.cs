/*
 * Starts every input device whose stored configuration is marked active and returns one error
 * message per device that failed. Without the collection license feature, it returns an empty list
 * without starting anything or publishing. Otherwise it loads general settings once and walks all
 * stored configuration names, restarting each active device through StartInputDevice. A start
 * failure is logged and collected so the remaining devices still start. After the loop,
 * ActiveInputDevicesStarted is published even if some starts failed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Privenex.Infrastructure;
using MediatR;
using Sentinel.Licensing;
using Utils.Logger;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands
{
    public class StartActiveInputDevicesHandler : IQueueableRequestHandler<StartActiveInputDevices, IReadOnlyList<string>>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(StartActiveInputDevicesHandler));
        private readonly IRepository<IInputConfiguration> _repository;
        private readonly ISettingsRepository<GeneralSettings> _generalSettingsRepository;
        /// <summary>
        /// Delegate that resolves an input device by its configuration name.
        /// </summary>
        private readonly InputDeviceLocator _deviceLocator;
        private readonly ILicenseManager _licenseManager;

        public StartActiveInputDevicesHandler(IRepository<IInputConfiguration> repository, ISettingsRepository<GeneralSettings> generalSettingsRepository, InputDeviceLocator deviceLocator, ILicenseManager licenseManager)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _generalSettingsRepository = generalSettingsRepository ?? throw new ArgumentNullException(nameof(generalSettingsRepository));
            _deviceLocator = deviceLocator ?? throw new ArgumentNullException(nameof(deviceLocator));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        #region IRequestHandler<StartActiveInputDevices>

        public async Task<IReadOnlyList<string>> Handle(StartActiveInputDevices request, CancellationToken cancellationToken)
        {
            var errors = new List<string>();

            if (!_licenseManager.IsFeatureAvailable(Feature.Collection))
            {
                // The list is still empty here, so callers see "no errors" both when nothing was
                // started and when everything succeeded.
                return errors;
            }

            // When no general settings are stored, a default instance is used.
            var generalSettings = _generalSettingsRepository.TryLoad() ?? new GeneralSettings();

            foreach (var configurationName in _repository.FindAll())
            {
                // Load sits outside the try block. An exception while loading therefore ends the
                // whole request before the event is published, unlike a start failure.
                var configuration = _repository.Load(configurationName);
                if (configuration.IsActive)
                {
                    try
                    {
                        // Devices start one after another, and each start finishes before the next
                        // configuration is loaded.
                        await StartInputDevice(generalSettings.VerboseLogging, configurationName, configuration);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Start of " + configurationName + " failed.", ex);
                        // For example, a device named Cam1 failing with the message "Timeout" adds
                        // "[Cam1]: Timeout".
                        errors.Add("[" + configurationName + "]: " + ex.Message);
                    }
                }
            }
            
            EventNotifier.Publish(new ActiveInputDevicesStarted());

            return errors;
        }

        private async Task StartInputDevice(bool verboseLogging, string deviceName, IInputConfiguration configuration)
        {
            var inputDevice = _deviceLocator(deviceName);
            inputDevice.SetVerboseLogging(verboseLogging);
            
            // A running device is stopped first so it restarts with the configuration just loaded.
            if (inputDevice.IsRunning)
            {
                await inputDevice.StopAsync().ConfigureAwait(false);
            }

            await inputDevice.StartAsync(configuration).ConfigureAwait(false);
        }

        #endregion
    }
}
