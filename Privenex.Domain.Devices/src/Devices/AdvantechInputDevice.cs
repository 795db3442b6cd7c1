/*
 * Streams analog input samples from a waveform control and turns them into one averaged value per
 * channel. The constructor probes for the driver DLL and only records whether it is missing or
 * outdated; StartAsync reports that. StartAsync, under _lock, opens the selected device, builds
 * the channels, allocates one queue per channel and an interleaved read buffer, configures the
 * scan, starts sampling and then attaches the event handlers. The DataReady handler drains driver
 * data into the queues, and ReadChannels averages each queue into its channel's last value.
 * StopAsync detaches the handlers, stops the device and clears all state, after which StartAsync
 * may run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Resources;
using Privenex.Infrastructure;
using Automation.BDaq;
using GalriNor.Types.Utilities;
using AnalogInputChannel = Privenex.Domain.Devices.Devices.Channels.AnalogInputChannel;
using LogManager = Utils.Logger.LogManager;
using ILogger = Utils.Logger.ILogger;

#nullable enable

namespace Privenex.Domain.Devices.Devices
{
    /// <summary>
    /// Driver for Advantech analog inputs.
    /// </summary>
    public class AdvantechInputDevice : AdvantechDeviceBase<WaveformAiCtrl>, IInputDevice
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(AdvantechInputDevice));

        /// <summary>
        /// Found a suitable Advantech DLL?
        /// </summary>
        private readonly bool _driverNotInstalled;

        /// <summary>
        /// Found a deprecated Advantech DLL?
        /// </summary>
        private readonly bool _driverIsOutdated;

        /// <summary>
        /// Guards _aiDevice, _dataScaled, _sectionBuffer and _channels, which start, stop, the
        /// driver's DataReady callback and ReadChannels all touch from possibly different threads.
        /// </summary>
        private readonly object _lock = new();
        private WaveformAiCtrl? _aiDevice;
        /// <summary>
        /// One queue per channel in scan order, each created with capacity SampleCount; index c
        /// matches _channels[c] and channel c of the scan.
        /// </summary>
        private LimitedQueue<double>[]? _dataScaled;
        /// <summary>
        /// Interleaved read buffer of SampleCount times channel count values; with 3 channels and
        /// SampleCount 100 it holds 300 doubles, and sample k of channel c sits at index k*3+c.
        /// </summary>
        private double[]? _sectionBuffer;

        /// <summary>
        /// Starts as an empty list so Channels is never null before the first start or after a
        /// stop.
        /// </summary>
        private IReadOnlyList<AnalogInputChannel> _channels = new List<AnalogInputChannel>();

        /// <inheritdoc />
        public event EventHandler<DeviceNotificationEventArgs>? NotificationOccurred;

        /// <summary>
        /// C'tor.
        /// </summary>
        public AdvantechInputDevice()
        {
            // Creating the probe control throws when the DLL or one of its entry points is
            // missing; both are caught so construction still succeeds, and StartAsync raises the
            // localized error later.
            try
            {
                // Test for the Advantech driver DLL.
                using AdvantechFakeCtrl fakeCtrl = new AdvantechFakeCtrl();
                fakeCtrl.DllFound = true;
            }
            catch (System.DllNotFoundException)
            {
                _driverNotInstalled = true;
                Log.Info("Advantech driver is not installed.");
            }
            catch (System.EntryPointNotFoundException)
            {
                // Dll found but missing utility function AdxGetDeviceProperty
                _driverIsOutdated = true;
                Log.Info("Advantech driver is outdated.");
            }
        }

        /// <inheritdoc />
        public void SetVerboseLogging(bool isVerbose)
        {
        }

        /// <inheritdoc />
        public string Name => "Analog Input";

        /// <inheritdoc />
        public bool IsRunning
        {
            get
            {
                // The field is read once into a local so all three checks see the same instance
                // even if another thread clears the field meanwhile.
                WaveformAiCtrl? device = _aiDevice;
                return device != null && device.Initialized && device.State == ControlState.Running;
            }
        }

        /// <inheritdoc />
        public IReadOnlyCollection<IInputChannel> Channels => _channels;

        /// <inheritdoc />
        public bool IsAnalog => true;

        /// <inheritdoc />
        public Task StartAsync(IInputConfiguration configuration)
        {
            Log.Info("Starting AdvantechInputDevice...");

            // The configuration type and driver checks come before any device state changes, so a
            // failed call here leaves the instance untouched.
            if (configuration is not AdvantechInputConfiguration inputConfiguration)
                throw new System.ArgumentException($"{nameof(AdvantechInputConfiguration)} expected.");

            if (_driverNotInstalled)
                throw new LocalizableException(Strings.ResourceManager, nameof(Strings.AdvantechDriverNotInstalled));

            if (_driverIsOutdated)
                throw new LocalizableException(Strings.ResourceManager, nameof(Strings.AdvantechDriverIsOutdated));

            // A configuration without a selected device fails with a localized message instead of
            // opening a default index.
            int deviceIndex = inputConfiguration.DeviceId ?? throw new LocalizableException(Strings.ResourceManager, nameof(Strings.DeviceMustBeSelected));

            lock (_lock)
            {
                if (IsRunning)
                    throw new InvalidOperationException("Analog input is already running.");

                // A non-null device that is not running has stopped on its own; starting again
                // is refused until StopAsync clears it.
                if (_aiDevice != null)
                    throw new InvalidOperationException("AI device should be null.");

                _aiDevice = new WaveformAiCtrl
                {
                    SelectedDevice = new DeviceInformation(deviceIndex)
                };

                // The profile is loaded only when a path is given; a failed load is logged and
                // start continues with the device's current settings.
                if (!string.IsNullOrWhiteSpace(inputConfiguration.ProfileFilePath) && BioFailed(_aiDevice.LoadProfile(inputConfiguration.ProfileFilePath)))
                    Log.Warn("Load profile failed.");

                try
                {
                    // If channel building throws, the new control is released so _aiDevice is null
                    // again and a later start is not refused by the null check above.
                    _channels = GetInputChannels(_aiDevice, inputConfiguration.GetChannels());
                }
                catch
                {
                    ReleaseDevice();
                    throw;
                }

                int channelCount = _channels.Count;

                _dataScaled = new LimitedQueue<double>[channelCount];

                for (int i = 0; i < channelCount; i++)
                {
                    _dataScaled[i] = new LimitedQueue<double>(inputConfiguration.SampleCount);
                }

                // Sized so a single GetData call can fill one complete section for every channel.
                _sectionBuffer = new double[inputConfiguration.SampleCount * channelCount];

                // from laboratory setting
                _aiDevice.Conversion.ClockRate = inputConfiguration.SamplingRateHz;
                // Scanning starts at channel 0 so buffer positions line up with the logical
                // channel numbers 0 to count-1 that GetInputChannels looks up.
                _aiDevice.Conversion.ChannelStart = 0;
                _aiDevice.Conversion.ChannelCount = channelCount;
                _aiDevice.Record.SectionLength = inputConfiguration.SampleCount;
                _aiDevice.Record.SectionCount = 0;

                // Prepare must succeed before Start; either failure releases the device so
                // IsRunning is false and _aiDevice is null.
                if (BioFailed(_aiDevice.Prepare()))
                {
                    ReleaseDevice();
                    throw new InvalidOperationException("Failed to prepare device sampling.");
                }

                if (BioFailed(_aiDevice.Start()))
                {
                    ReleaseDevice();
                    throw new InvalidOperationException("Failed to start device sampling.");
                }
            }

            // These are the same three handlers StopAsync detaches.
            _aiDevice.Overrun += AiDeviceOnOverrun;
            _aiDevice.Stopped += AiDeviceOnStopped;
            _aiDevice.DataReady += AiDeviceOnDataReady;

            Log.Info("Streaming analog input started.");

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task StopAsync()
        {
            Log.Info("Stopping AdvantechInputDevice...");

            // Handlers are detached before the lock is taken; a DataReady callback already inside
            // the lock finishes before the device is stopped and released.
            if (_aiDevice != null)
            {
                _aiDevice.DataReady -= AiDeviceOnDataReady;
                _aiDevice.Stopped -= AiDeviceOnStopped;
                _aiDevice.Overrun -= AiDeviceOnOverrun;
            }

            lock (_lock)
            {
                // Throws only when no device exists; a device that is not running is still
                // disposed.
                if (_aiDevice == null)
                    throw new InvalidOperationException("Analog input is already stopped.");

                // Stop is sent only to a running device; a failed stop is logged and the device is
                // still released.
                if (IsRunning && BioFailed(_aiDevice.Stop()))
                    Log.Error("Device failed to stop.");

                ReleaseDevice();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the available analog input devices.
        /// </summary>
        /// <returns>The available input devices.</returns>
        public static IReadOnlyList<AdvantechInputDeviceInfo> GetAvailableDevices()
        {
            // The factory wraps each found name and id as input device info.
            return GetAvailableDevices(delegate (string name, int id)
            {
                return new AdvantechInputDeviceInfo(name, id);
            });
        }

        private static void AiDeviceOnOverrun(object? sender, BfdAiEventArgs e)
        {
            Log.Debug("Buffer overrun.");
        }

        private static void AiDeviceOnStopped(object? sender, BfdAiEventArgs e)
        {
            Log.Info("Streaming analog input stopped.");
        }

        /// <summary>
        /// Drains all samples the driver reports into the per-channel queues. Each pass reads at
        /// most one buffer, so with 2 channels, a 200-value buffer and e.Count 500 it reads 200,
        /// 200 and 100, then a further call with 0 requested returns 0 and ends the loop.
        /// </summary>
        private void AiDeviceOnDataReady(object? sender, BfdAiEventArgs e)
        {
            lock (_lock)
            {
                // Returns quietly when a callback arrives after ReleaseDevice has cleared the
                // state.
                if (_aiDevice == null || _dataScaled == null || _sectionBuffer == null)
                    return;

                int availableChannelCount = _aiDevice.Conversion.ChannelCount;
                int availableSampleCount = e.Count;
                if (_dataScaled.Length != availableChannelCount)
                    throw new InvalidOperationException("Number of channels differ.");
                // Fewer samples than channels is not a full scan, so nothing is read this time.
                if (availableSampleCount < availableChannelCount)
                    return;

                int readSampleCount;
                do
                {
                    int bufferSampleCount = System.Math.Min(_sectionBuffer.Length, availableSampleCount);
                    if (BioFailed(_aiDevice.GetData(bufferSampleCount, _sectionBuffer, 0, out readSampleCount)))
                    {
                        Log.Warn("Reading of analog values failed.");
                        // On a failed read every channel's value is reset so consumers do not keep
                        // seeing the last good reading.
                        foreach (AnalogInputChannel channel in _channels)
                        {
                            channel.ResetValue();
                        }
                        return;
                    }

                    availableSampleCount -= readSampleCount;

                    for (int c = 0; c < availableChannelCount; c++)
                    {
                        LimitedQueue<double> sectionData = _dataScaled[c];
                        // Starting at c and stepping by the channel count picks channel c out of
                        // the interleaved buffer; with 3 channels and 9 values read, channel 1
                        // takes indices 1, 4 and 7.
                        for (int i = c; i < readSampleCount; i += availableChannelCount)
                        {
                            sectionData.Enqueue(_sectionBuffer[i]);
                        }
                    }
                }
                while (readSampleCount > 0);
            }
        }

        /// <inheritdoc />
        public void ReadChannels()
        {
            // Averages whatever is queued for each channel; a channel with an empty queue keeps
            // its previous value.
            lock (_lock)
            {
                if (_dataScaled == null)
                    throw new InvalidOperationException("Analog input must be running to read channels.");

                if (_dataScaled.Length != _channels.Count)
                    throw new InvalidOperationException("Number of channels differ.");

                for (int c = 0; c < _channels.Count; c++)
                {
                    LimitedQueue<double> sectionData = _dataScaled[c];
                    if (sectionData.Count > 0)
                        _channels[c].UpdateLastValueFromAnalogValue(sectionData.Average());
                }
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Releases nothing itself; it only throws when StopAsync has not yet cleared the
            // device.
            lock (_lock)
            {
                if (IsRunning || _aiDevice != null)
                    throw new System.InvalidOperationException("Analog input must be stopped before disposing.");
            }
        }

        /// <summary>
        /// Builds one channel per logical number, taking the smaller of the device's and the
        /// configuration's channel counts; a 16-channel device with 4 configured channels gives 4.
        /// The driver's value range supplies the analog min and max, the configuration the digital
        /// min and max.
        /// </summary>
        private static AnalogInputChannel[] GetInputChannels(WaveformAiCtrl aiDevice, IReadOnlyList<AnalogInputChannelConfiguration> channelConfigurations)
        {
            if (aiDevice is null)
                throw new ArgumentNullException(nameof(aiDevice));

            if (channelConfigurations is null)
                throw new ArgumentNullException(nameof(channelConfigurations));

            int channelCount = System.Math.Min(aiDevice.ChannelCount, channelConfigurations.Count);

            AnalogInputChannel[] result = new AnalogInputChannel[channelCount];

            for (int i = 0; i < channelCount; i++)
            {
                AiChannel channel = aiDevice.Channels.FirstOrDefault(c => c.LogicalNumber == i) ?? throw new InvalidOperationException($"Logical channel {i} does not exist.");
                // Only the numeric interval of the channel's value range is used; the unit is
                // discarded.
                BDaqApi.AdxGetValueRangeInformation(channel.ValueRange, 0, new StringBuilder(), out MathInterval bDaqRange, out ValueUnit _);
                double minDigitalValue = channelConfigurations[i].MinDigitalValue;
                double maxDigitalValue = channelConfigurations[i].MaxDigitalValue;
                string channelName = $"{i}";
                result[i] = new AnalogInputChannel(channelName, bDaqRange.Min, bDaqRange.Max, minDigitalValue, maxDigitalValue);
            }

            if (result.Any(c => c is null))
                throw new InvalidOperationException("All channels must be initialized.");

            return result;
        }

        /// <summary>
        /// Callers hold _lock. Disposing the control and nulling every buffer returns the instance
        /// to the state StartAsync expects, so IsRunning is false and _dataScaled is null.
        /// </summary>
        private void ReleaseDevice()
        {
            _aiDevice?.Dispose();
            _aiDevice = null;
            _dataScaled = null;
            _sectionBuffer = null;
            _channels = new List<AnalogInputChannel>();
        }

        /// <summary>
        /// Checks whether a driver call returned an error code.
        /// </summary>
        private static bool BioFailed(ErrorCode err)
        {
            // Codes that are negative and not below the given bound count as failures; zero,
            // positive codes and negative codes below the bound return false.
            int code = (int)err;
            return code < 0 && code >= unchecked((int)0xE0000000);
        }
    }
}
