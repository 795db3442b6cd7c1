/*
 * Chooses the input value provider for a measurement. Live modes read from the injected input
 * devices through DevicesInputValuesProvider. Playback reads a recorded TSV file through
 * RecordedValuesProvider, built with the injected reader factory. When the recorded file does not
 * exist, a NullValuesProvider is returned, so callers always get a provider and never null. The
 * first overload builds a live provider without start taring. The last overload always builds a
 * file-based provider. Both dependencies are required at construction and are shared by every
 * provider this factory creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privenex.Domain.Computation;
using Privenex.Domain.Devices;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Utilities;

namespace Privenex.Domain.Inputs
{
    /// <summary>
    /// Factory class for creating <see cref="IInputValuesProvider" />.
    /// </summary>
    /// <seealso cref="IInputValuesProviderFactory" />
    internal class InputValuesProviderFactory : IInputValuesProviderFactory
    {
        /// <summary>
        /// The input devices
        /// </summary>
        private readonly IInputDevice[] _inputDevices;

        /// <summary>
        /// The TSV data file factory
        /// </summary>
        private readonly ITsvDataFileFactory _tsvDataFileFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputValuesProviderFactory"/> class.
        /// </summary>
        /// <param name="inputDevices">The input devices.</param>
        /// <param name="tsvDataFileFactory">The TSV data file factory.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public InputValuesProviderFactory(IInputDevice[] inputDevices, ITsvDataFileFactory tsvDataFileFactory)
        {
            _inputDevices = inputDevices ?? throw new ArgumentNullException(nameof(inputDevices));
            _tsvDataFileFactory = tsvDataFileFactory ?? throw new ArgumentNullException(nameof(tsvDataFileFactory));
        }

        /// <inheritdoc />
        public IInputValuesProvider TryCreate(IReadOnlyCollection<ComputedValueConfig> inputValueConfigs)
        {
            if (inputValueConfigs == null)
            {
                throw new ArgumentNullException(nameof(inputValueConfigs));
            }

            // With tareSelectedChannels false, TareAtStart flags are ignored, but each config's
            // existing TareValue is still subtracted from readings.
            return new DevicesInputValuesProvider(inputValueConfigs, _inputDevices, tareSelectedChannels: false);
        }

        /// <inheritdoc />
        public IInputValuesProvider TryCreate(MeasurementMode mode, IReadOnlyCollection<ComputedValueConfig> inputValueConfigs, IReadOnlyCollection<ProbeValueId> inputValueTypes, string inputValuesFilePath)
        {
            switch (mode)
            {
                case MeasurementMode.Run:
                case MeasurementMode.RunWithRecording:
                    if (inputValueConfigs == null)
                    {
                        throw new ArgumentNullException(nameof(inputValueConfigs));
                    }

                    // Start taring is enabled here, so each channel whose config has TareAtStart
                    // uses its first non-null reading as the tare value.
                    return new DevicesInputValuesProvider(inputValueConfigs, _inputDevices, tareSelectedChannels: true);

                case MeasurementMode.Playback:

                    // File.Exists returns false for a null or missing path, so either case yields
                    // the empty provider before the argument checks below run.
                    if (!File.Exists(inputValuesFilePath))
                    {
                        return new NullValuesProvider();
                    }

                    if (inputValueTypes == null)
                    {
                        throw new ArgumentNullException(nameof(inputValueTypes));
                    }

                    if (inputValuesFilePath == null)
                    {
                        throw new ArgumentNullException(nameof(inputValuesFilePath));
                    }

                    if (inputValueTypes.Any(val => !val.IsInput))
                    {
                        throw new ArgumentException("One or more value types are not inputs.", nameof(inputValueTypes));
                    }

                    // The recorded provider reads the header and all rows up front and looks
                    // values up by frame id. Value types not found in the header always produce
                    // null values.
                    return new RecordedValuesProvider(inputValueTypes, _tsvDataFileFactory, inputValuesFilePath);

                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        /// <inheritdoc />
        public IInputValuesProvider TryCreate(IReadOnlyCollection<ProbeValueId> inputValueTypes, string inputValuesFilePath)
        {
            if (inputValueTypes == null)
            {
                throw new ArgumentNullException(nameof(inputValueTypes));
            }

            if (inputValuesFilePath == null)
            {
                throw new ArgumentNullException(nameof(inputValuesFilePath));
            }

            if (inputValueTypes.Any(val => !val.IsInput))
            {
                throw new ArgumentException("One or more value types are not inputs.", nameof(inputValueTypes));
            }

            IInputValuesProvider result;
            // A missing recording gives a provider whose updates leave the caller's values
            // untouched, instead of the exception RecordedValuesProvider would throw.
            if (!File.Exists(inputValuesFilePath))
            {
                result = new NullValuesProvider();
            }
            else
            {
                result = new RecordedValuesProvider(inputValueTypes, _tsvDataFileFactory, inputValuesFilePath);
            }

            return result;
        }
    }
}
