/*
 * Base class for loading one analog output device's configuration from the output repository, by
 * the name a derived class supplies. When nothing is stored under that name, it returns a default
 * instance.
 */
using System;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;

namespace Privenex.Application.Devices.Queries.AnalogOutput
{
    public abstract class LoadAnalogConfigurationHandler<T>
        where T : AnalogOutputConfiguration, new()
    {
        private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;

        protected abstract string DeviceName { get; }

        protected LoadAnalogConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository)
        {
            _outputConfigurationRepository = outputConfigurationRepository
                                             ?? throw new ArgumentNullException(nameof(outputConfigurationRepository));
        }

        /// <summary>
        /// Returns a new default T when the repository has no entry for DeviceName, and otherwise
        /// the stored entry cast to T. The cast throws InvalidCastException if that entry is a
        /// different configuration type.
        /// </summary>
        protected T LoadConfiguration()
        {
            // The new() constraint on T is what makes this default possible.
            var configuration = new T();
            if (_outputConfigurationRepository.Contains(DeviceName))
            {
                configuration = (T) _outputConfigurationRepository.Load(DeviceName);
            }

            return configuration;
        }
    }
}
