/*
 * Shared base for the analog-input save handlers. A derived handler builds a concrete
 * IInputConfiguration and calls SaveConfiguration. That method rejects null, requires the
 * input-devices license feature, and only then writes to the injected repository.
 */
using System;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using Sentinel.Licensing;

namespace Privenex.Application.Devices.Commands.AnalogInput
{
    public abstract class SaveAnalogInputConfigurationHandler
    {
        private readonly IRepository<IInputConfiguration> _configurationRepository;
        private readonly ILicenseManager _licenseManager;

        protected SaveAnalogInputConfigurationHandler(
            IRepository<IInputConfiguration> configurationRepository,
            ILicenseManager licenseManager)
        {
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        /// <summary>
        /// Both guards run before Save, so a null or unlicensed configuration never reaches the
        /// repository. Each failure comes back to the caller as an exception.
        /// </summary>
        protected void SaveConfiguration(IInputConfiguration configuration)
        {
            if (configuration is null) throw new ArgumentNullException(nameof(configuration));

            if (!_licenseManager.IsFeatureAvailable(Feature.InputDevices))
                throw new InvalidOperationException("Currently used license does not support input devices.");

            _configurationRepository.Save(configuration);
        }
    }
}
