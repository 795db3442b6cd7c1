/*
 * Routes computed probe values to output device channels according to a set of output value
 * configs grouped by device name. Construction prepares the devices at once: analog channels get
 * their min/max bounds and an initial zero, and incremental channels get their increment size.
 * Each SendValues call writes one value per configured channel and flushes each device, also
 * passing extended values and tracked probes to extended devices. Dispose resets extended devices
 * and then every channel of every device.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Probes;

using MoreLinq;

namespace Privenex.Domain.Devices
{
    internal class RealTimeValuesSender : IValuesSender
    {
        /// <summary>
        /// Maps each device name to its configs. A name with no configs yields an empty sequence
        /// rather than an error.
        /// </summary>
        private readonly ILookup<string, OutputValueConfig> _configByDeviceName;
        private readonly IOutputDevice[] _outputDevices;

        public RealTimeValuesSender(IReadOnlyCollection<OutputValueConfig> outputValueConfigs, IOutputDevice[] outputDevices)
        {
            if (outputValueConfigs == null)
            {
                throw new ArgumentNullException(nameof(outputValueConfigs));
            }

            _configByDeviceName = outputValueConfigs.ToLookup(cfg => cfg.Id.DeviceName);
            _outputDevices = outputDevices ?? throw new ArgumentNullException(nameof(outputDevices));

            // Analog devices without any config are skipped. For the rest, bounds are set before
            // the zeros are written, so each channel already has its range when first updated.
            foreach (var analogOutputDevice in _outputDevices.OfType<IAnalogOutputDevice>())
            {
                var valueConfigs = _configByDeviceName[analogOutputDevice.Name].ToArray();
                if (valueConfigs.Length == 0)
                {
                    continue;
                }

                UpdateMinMaxValues(analogOutputDevice, valueConfigs);
                // The getter ignores the probe id and returns 0. For example, two configured
                // channels on one device both start at 0, followed by a single Flush.
                SendValuesToDevice(analogOutputDevice, valueConfigs, o => 0);
            }

            foreach (var incrementalOutputDevice in _outputDevices.OfType<IIncrementalOutputDevice>())
            {
                // No length check is needed here: for a device with no configs the lookup returns
                // an empty sequence and nothing is updated.
                var valueConfigs = _configByDeviceName[incrementalOutputDevice.Name];
                UpdateIncrementSize(incrementalOutputDevice, valueConfigs);
            }
        }

        public void SendValues(IReadOnlyDictionary<ProbeValueId, ComputedValue> outputValues, IReadOnlyDictionary<ProbeValueId, double?[]> extendedValues, IValueConverter converter, IReadOnlyCollection<IComputedProbe> trackedProbes)
        {
            if (outputValues == null)
            {
                throw new ArgumentNullException(nameof(outputValues));
            }
            Dictionary<string, double?[]> extendedValuesByString = null;
            foreach (var group in _configByDeviceName)
            {
                var deviceName = group.Key;
                // First throws if no device has this name, so every device name in the configs
                // must match some device's Name.
                var device = _outputDevices.First(o => o.Name == deviceName);
                if (device is IExtendedOutputDevice extendedDevice)
                {
                    // The string-keyed copy of extendedValues is built at most once per call and
                    // shared by every extended device in that call.
                    if (extendedValuesByString == null)
                    {
                        extendedValuesByString = extendedValues.ToDictionary(k => k.Key.ToString(), v => v.Value);
                    }
                    extendedDevice.UpdateValues(extendedValuesByString);
                    extendedDevice.UpdateProbes(converter, trackedProbes);
                }

                // The dictionary indexer throws if a configured ProbeValueId has no entry in
                // outputValues.
                SendValuesToDevice(device, group, probeValueId => outputValues[probeValueId].Value);
            }
        }

        private static void SendValuesToDevice(IOutputDevice device, IEnumerable<OutputValueConfig> valueConfigs, Func<ProbeValueId, double?> getValue)
        {
            foreach (var config in valueConfigs)
            {
                var channelName = config.Id.ChannelName;
                var value = getValue(config.ProbeValueId);
                var channel = device.Channels.FirstOrDefault(o => o.Name == channelName);
                if (channel == null)
                {
                    throw new InvalidOperationException(
                        $"{device.Name} does not have any channel of the requested name '{channelName}'.");
                }

                channel.UpdateValue(value);
            }

            // Flush runs once per device after all its channels are updated. A missing channel
            // name throws before this point is reached.
            device.Flush();
        }

        private static void UpdateMinMaxValues(IAnalogOutputDevice device, IEnumerable<OutputValueConfig> valueConfigs)
        {
            foreach (var config in valueConfigs)
            {
                // Both bounds must be present; if either is missing, construction of the sender is
                // aborted.
                if (!config.MinValue.HasValue || !config.MaxValue.HasValue)
                {
                    throw new InvalidOperationException("Logic Error - Min/Max digital value of OutputValueConfig must be set.");
                }

                var channelName = config.Id.ChannelName;
                var channel = device.AnalogChannels.FirstOrDefault(o => o.Name == channelName);
                if (channel == null)
                {
                    throw new InvalidOperationException(
                        $"{device.Name} does not have any channel of the requested name '{channelName}'.");
                }

                channel.MinValue = config.MinValue.Value;
                channel.MaxValue = config.MaxValue.Value;
            }
        }

        private static void UpdateIncrementSize(IIncrementalOutputDevice device, IEnumerable<OutputValueConfig> valueConfigs)
        {
            foreach (var config in valueConfigs)
            {
                if (!config.IncrementSize.HasValue)
                {
                    throw new InvalidOperationException("Logic Error - IncrementSize of OutputValueConfig must be set.");
                }

                var channelName = config.Id.ChannelName;
                var channel = device.IncrementalChannels.FirstOrDefault(o => o.Name == channelName);
                if (channel == null)
                {
                    throw new InvalidOperationException(
                        $"{device.Name} does not have any channel of the requested name '{channelName}'.");
                }

                channel.IncrementSize = config.IncrementSize.Value;
            }
        }

        public void Dispose()
        {
            foreach (var extendedOutputDevice in _outputDevices.OfType<IExtendedOutputDevice>())
            {
                extendedOutputDevice.ResetValues();
            }

            // Resets every channel of every device, not only the configured ones, after the
            // extended devices have cleared their own values.
            _outputDevices.SelectMany(o => o.Channels)
                .ForEach(o => o.ResetValue());
        }
    }
}
