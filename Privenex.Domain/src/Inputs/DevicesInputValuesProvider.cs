using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Methods.Values;
using MoreLinq;

namespace Privenex.Domain.Inputs
{
    /// <summary>
    /// Gets input values using the input devices.
    /// </summary>
    /// <seealso cref="IInputValuesProvider" />
    internal sealed class DevicesInputValuesProvider : IInputValuesProvider
    {
        /// <summary>
        /// The input value configs
        /// </summary>
        private readonly IReadOnlyCollection<ComputedValueConfig> _inputValueConfigs;

        /// <summary>
        /// The active input devices
        /// </summary>
        private readonly IInputDevice[] _activeInputDevices;

        /// <summary>
        /// The active input channels by identifier
        /// </summary>
        private readonly IReadOnlyDictionary<ProbeValueId, IInputChannel> _activeInputChannelsById;

        /// <summary>
        /// The tare pending
        /// </summary>
        private readonly bool[] _tarePending;

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicesInputValuesProvider" /> class.
        /// </summary>
        /// <param name="inputValueConfigs">The input value configs.</param>
        /// <param name="inputDevices">The input devices.</param>
        /// <param name="tareSelectedChannels">If true, tare selected channels at start.</param>
        /// <exception cref="ArgumentNullException">inputValueConfigs or inputDevices</exception>
        /// <exception cref="ArgumentException">Logic error - only input values are allowed. - inputValueConfigs</exception>
        public DevicesInputValuesProvider(IReadOnlyCollection<ComputedValueConfig> inputValueConfigs, IInputDevice[] inputDevices, bool tareSelectedChannels)
        {
            // This runs before the null check below, so a null inputValueConfigs throws
            // NullReferenceException here, not ArgumentNullException.
            if (inputValueConfigs.Any(item => !item.Id.IsInput))
            {
                throw new ArgumentException("Logic error - only input values are allowed.", nameof(inputValueConfigs));
            }

            if (inputDevices == null)
            {
                throw new ArgumentNullException(nameof(inputDevices));
            }

            this._inputValueConfigs = inputValueConfigs ?? throw new ArgumentNullException(nameof(inputValueConfigs));
            // A device counts as active when any probe id starts with its name; a device whose
            // name prefixes another's matches both.
            this._activeInputDevices = inputDevices.Where(device => inputValueConfigs.Any(config => config.Id.ProbeId.StartsWith(device.Name))).ToArray();
            // Channels are taken from all running devices, not just active ones, so a channel is
            // read only if its device is also active.
            this._activeInputChannelsById = GetActiveChannelsById(inputDevices);

            // Without taring, _tarePending stays null, which UpdateLastValues checks before
            // indexing.
            if (tareSelectedChannels)
            {
                // The flags are positional; index i must follow the same enumeration order as
                // _inputValueConfigs in UpdateLastValues.
                _tarePending = inputValueConfigs.Select(item => item.TareAtStart).ToArray();
            }
        }

        /// <summary>
        /// Gets the input data file path.
        /// </summary>
        public string InputDataFilePath => string.Empty;

        /// <inheritdoc />
        public void ClearLastValues()
        {
            _activeInputChannelsById.Values.ForEach(ch => ch.ResetValue());
        }

        /// <inheritdoc />
        public void UpdateLastValues(long frameId, IDictionary<ProbeValueId, ComputedValue> valuesToUpdate)
        {
            if (valuesToUpdate == null)
            {
                throw new ArgumentNullException(nameof(valuesToUpdate));
            }

            foreach (var device in _activeInputDevices)
            {
                if (device.IsRunning)
                {
                    device.ReadChannels();
                }
            }

            var i = 0;
            foreach (var config in _inputValueConfigs)
            {
                if (_activeInputChannelsById.TryGetValue(config.Id, out var channel))
                {
                    // A tare waits until the channel has produced a value, so taring can complete
                    // on a later frame than the first.
                    if (_tarePending != null && _tarePending[i])
                    {
                        if (channel.LastValue.HasValue)
                        {
                            // The tare is written into the shared config, so it persists beyond
                            // this provider and affects any other user of the config.
                            config.TareValue = channel.LastValue.Value;
                            _tarePending[i] = false;
                        }
                    }

                    // A null LastValue stays null after subtraction; IsTared is true for any
                    // nonzero tare, e.g. last 5.2 with tare 1.2 gives 4.0 marked tared.
                    valuesToUpdate[config.Id] = new ComputedValue(channel.LastValue - config.TareValue) { IsTared = config.TareValue != 0 };
                }
                else
                {
                    valuesToUpdate[config.Id] = new ComputedValue(null);
                }

                // The index advances for every config, including ones without a channel, to stay
                // aligned with _tarePending.
                i++;
            }
        }

        /// <summary>
        /// Gets the active input channels.
        /// </summary>
        /// <param name="inputDevices">The input devices.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">inputDevices</exception>
        private static Dictionary<ProbeValueId, IInputChannel> GetActiveChannelsById(IInputDevice[] inputDevices)
        {
            if (inputDevices == null)
            {
                throw new ArgumentNullException(nameof(inputDevices));
            }

            var result = new Dictionary<ProbeValueId, IInputChannel>();

            foreach (var device in inputDevices)
            {
                if (device.IsRunning)
                {
                    foreach (var channel in device.Channels)
                    {
                        // Add throws if two running devices produce the same device and channel
                        // id.
                        result.Add(ProbeValueId.CreateForInput(device.Name, channel.Name), channel);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
