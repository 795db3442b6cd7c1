/*
 * Base class for handlers that reapply a stored configuration to a named device. Handle resolves
 * the device, copies the verbose-logging flag from general settings onto it, and stops it if it is
 * running. It then loads the saved configuration for that name and starts the device with it only
 * when runDevice is true. Derived handlers supply the device name and the run flag.
 */
using System;
using System.Threading.Tasks;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;

namespace Privenex.Application.Devices.Commands
{
    public abstract class ApplyConfigurationHandler<TConfiguration, TChannel>
        where TConfiguration : class, IDeviceConfiguration
        where TChannel : IDeviceChannel
    {
        private readonly IRepository<TConfiguration> _outputConfigurationRepository;
        private readonly ISettingsRepository<GeneralSettings> _generalSettingsRepository;
        /// <summary>
        /// Resolves a device instance from its name, once per Handle call.
        /// </summary>
        private readonly Func<string, IIoDevice<TConfiguration, TChannel>> _deviceLocator;

        protected ApplyConfigurationHandler(IRepository<TConfiguration> outputConfigurationRepository, 
            ISettingsRepository<GeneralSettings> generalSettingsRepository,
            Func<string, IIoDevice<TConfiguration, TChannel>> deviceLocator)
        {
            _outputConfigurationRepository = outputConfigurationRepository;
            _generalSettingsRepository = generalSettingsRepository;
            _deviceLocator = deviceLocator;
        }

        protected async Task Handle(string outputDeviceName, bool runDevice)
        {
            var outputDevice = _deviceLocator(outputDeviceName);
            // When no general settings are stored, a default instance is used, so VerboseLogging
            // always has a value.
            var generalSettings = _generalSettingsRepository.TryLoad() ?? new GeneralSettings();
            outputDevice.SetVerboseLogging(generalSettings.VerboseLogging);
            // The device is stopped first so a running device restarts with the freshly loaded
            // configuration. When runDevice is false, the device simply ends up stopped.
            if (outputDevice.IsRunning)
            {
                await outputDevice.StopAsync().ConfigureAwait(false);
            }

            // The configuration is loaded after the stop and even when runDevice is false, so a
            // failing load still leaves the device stopped.
            var configuration = _outputConfigurationRepository.Load(outputDeviceName);

            if (runDevice)
            {
                await outputDevice.StartAsync(configuration);
            }
        }
    }
}
