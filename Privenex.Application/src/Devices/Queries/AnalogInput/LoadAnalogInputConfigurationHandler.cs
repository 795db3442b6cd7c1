/*
 * Holds the shared loading logic for analog input configurations of type T. A derived handler
 * supplies the repository key through DeviceName and calls LoadConfiguration, which checks the
 * licence and returns either the stored configuration or a new T.
 */
using System;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using Sentinel.Licensing;

namespace Privenex.Application.Devices.Queries.AnalogInput
{
  /// <summary>
  /// The new() constraint lets LoadConfiguration create a default T when nothing is stored.
  /// </summary>
  public abstract class LoadAnalogInputConfigurationHandler<T> where T : AnalogInputConfiguration, new()
  {
    private readonly IRepository<IInputConfiguration> _configurationRepository;
    private readonly ILicenseManager _licenseManager;

    protected LoadAnalogInputConfigurationHandler(IRepository<IInputConfiguration> configurationRepository,
      ILicenseManager licenseManager)
    {
      _configurationRepository = configurationRepository ??
        throw new ArgumentNullException(nameof(configurationRepository));
      _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
    }

    protected abstract string DeviceName { get; }

    protected T LoadConfiguration()
    {
      // Without the PrivenexInputs licence feature this throws before the repository is read.
      if (_licenseManager.IsFeatureAvailable(Feature.PrivenexInputs) == false)
      {
        throw new InvalidOperationException(
          "Currently used license does not support input devices.");
      }

      var config = new T();
      if (_configurationRepository.Contains(DeviceName))
      {
        // The stored entry must be a T; an entry of another configuration type throws
        // InvalidCastException.
        config = (T)_configurationRepository.Load(DeviceName);
      }

      return config;
    }
  }
}
