/*
 * Creates a values sender over the injected output devices for a given set of output value
 * configs.
 */
using System;
using System.Collections.Generic;

using Privenex.Domain.Outputs;

namespace Privenex.Domain.Devices
{
    internal class ValueSenderFactory : IValueSenderFactory
    {
        private readonly IOutputDevice[] _outputDevices;

        public ValueSenderFactory(IOutputDevice[] outputDevices)
        {
            _outputDevices = outputDevices ?? throw new ArgumentNullException(nameof(outputDevices));
        }

        public IValuesSender Create(IReadOnlyCollection<OutputValueConfig> outputValueConfigs)
        {
            // Each call builds a new sender whose constructor immediately writes bounds, zeros and
            // increment sizes to these shared devices.
            return new RealTimeValuesSender(outputValueConfigs, _outputDevices);
        }
    }
}
