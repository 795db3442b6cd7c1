/*
 * Drives analog outputs through an instant output control. StartAsync opens the selected device,
 * either loads a profile or forces one value range onto every channel, and builds one output
 * channel per hardware channel along with a text describing their ranges. Consumers set each
 * channel's LastValue and call Flush, which scales every set value linearly into the channel's
 * analog range and writes it to the matching hardware index. StopAsync disposes the control and
 * clears the channels; Dispose only checks that this happened.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Resources;
using Automation.BDaq;
using GalriNor.Types.Utilities;
using LogManager = Utils.Logger.LogManager;
using ILogger = Utils.Logger.ILogger;

namespace Privenex.Domain.Devices.Devices
{
    using Privenex.Domain.Devices.Channels;
    using Privenex.Domain.Devices.Configurations;
    using Privenex.Domain.Devices.Devices.Channels;
    using Privenex.Infrastructure;

    /// <summary>
    /// Representation of the Advantech analog output device.
    /// </summary>
    public class AdvantechOutputDevice : AdvantechDeviceBase<InstantAoCtrl>, IAnalogOutputDevice
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(AdvantechOutputDevice));

        /// <summary>
        /// Found a suitable Advantech DLL?
        /// </summary>
        private readonly bool _driverNotInstalled;

        /// <summary>
        /// Found a deprecated Advantech DLL?
        /// </summary>
        private readonly bool _driverIsOutdated;

        /// <summary>
        /// Non-null exactly between a successful StartAsync and StopAsync; start, stop, Flush and
        /// GetSupportedRanges all test it.
        /// </summary>
        private InstantAoCtrl? _aoDevice;
        private IReadOnlyCollection<AnalogOutputChannel> _channels = new List<AnalogOutputChannel>();
        /// <summary>
        /// Filled by GetOutputChannels; Description returns it only while running and a fixed
        /// placeholder otherwise.
        /// </summary>
        private string _description = string.Empty;

        /// <inheritdoc />
        public event EventHandler<DeviceNotificationEventArgs>? NotificationOccurred;

        /// <summary>
        /// C'tor.
        /// </summary>
        public AdvantechOutputDevice()
        {
            // Creating the probe control throws when the DLL or one of its entry points is
            // missing; both are caught so construction succeeds and StartAsync raises the
            // localized error.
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
        public string Name => "Advantech DAQ";

        /// <inheritdoc />
        public string Description
        {
            get => IsRunning ? _description : "N/A";
            private set => _description = value;
        }

        /// <inheritdoc />
        public IReadOnlyCollection<IOutputChannel> Channels => _channels;

        /// <inheritdoc />
        public IReadOnlyCollection<IAnalogOutputChannel> AnalogChannels => _channels;

        /// <inheritdoc />
        public bool IsRunning => _aoDevice != null && _aoDevice.Initialized;

        /// <inheritdoc />
        public Task StartAsync(IOutputConfiguration configuration)
        {
            Log.Info("Starting AdvantechOutputDevice...");

            if (configuration is not AdvantechOutputConfiguration outputConfiguration)
                throw new ArgumentException($"{nameof(AdvantechOutputConfiguration)} expected.");

            if (_driverNotInstalled)
                throw new LocalizableException(Strings.ResourceManager, nameof(Strings.AdvantechDriverNotInstalled));

            if (_driverIsOutdated)
                throw new LocalizableException(Strings.ResourceManager, nameof(Strings.AdvantechDriverIsOutdated));
            
            // Both checks must pass, so a second start is refused until StopAsync has cleared the
            // control.
            if (IsRunning)
                throw new InvalidOperationException("Analog output is already running.");

            if (_aoDevice != null)
                throw new InvalidOperationException("AO device should be null.");

            int deviceIndex = outputConfiguration.DeviceId ?? throw new LocalizableException(Strings.ResourceManager, nameof(Strings.DeviceMustBeSelected));
            _aoDevice = new InstantAoCtrl
            {
                SelectedDevice = new DeviceInformation(deviceIndex)
            };

            // A range value of -1 means keep the per-channel ranges from the profile; any other
            // value is written to every channel below.
            bool useDefaultRangeFromProfile = (int)outputConfiguration.AnalogRange == -1;

            // Load profile and read analog channel attributes.
            if (useDefaultRangeFromProfile && !string.IsNullOrWhiteSpace(outputConfiguration.ProfileFilePath) && _aoDevice.LoadProfile(outputConfiguration.ProfileFilePath) != ErrorCode.Success)
                Log.Warn("Load profile failed.");

            // Forcing one range skips the profile entirely, so all channels share that range.
            if (!useDefaultRangeFromProfile)
            {
                // Override all channels for single range.
                foreach (var aoChannel in _aoDevice.Channels)
                {
                    aoChannel.ValueRange = outputConfiguration.AnalogRange;
                }
            }

            // Channels are built after the ranges are settled so each channel's analog min and max
            // reflect the final range.
            var channels = GetOutputChannels(_aoDevice);
            _channels = channels; 
            return Task.FromResult(0);
        }

        /// <inheritdoc />
        public Task StopAsync()
        {
            Log.Info("Stopping AdvantechOutputDevice...");

            // Stop is refused unless the control is both present and initialized.
            if (!IsRunning || _aoDevice == null)
                throw new InvalidOperationException("Analog output is already stopped.");

            _aoDevice.Dispose();
            _aoDevice = null;
            _channels = new List<AnalogOutputChannel>();
            return Task.FromResult(0);
        }

        /// <summary>
        /// Get all analog output ranges which are supported.
        /// E.g. 0V to 10V range; -5 to +5V range, etc.
        /// </summary>
        /// <returns></returns>
        public ValueRange[] GetSupportedRanges()
        {
            // Supported ranges are read from the open control, so the device must be started
            // first.
            if (!IsRunning || _aoDevice == null)
                throw new InvalidOperationException("Analog output must be running first!");
            return _aoDevice.Features.ValueRanges;
        }

        /// <summary>
        /// Gets the available analog output devices.
        /// </summary>
        /// <returns>The available output devices.</returns>
        public static IReadOnlyList<AdvantechOutputDeviceInfo> GetAvailableDevices()
        {
            return GetAvailableDevices(delegate (string name, int id) 
            { 
                return new AdvantechOutputDeviceInfo(name, id);
            });
        }

        /// <inheritdoc />
        public void Flush()
        {
            // Does nothing when not running, so callers may flush at any time.
            if (!IsRunning || _aoDevice == null)
                return;

            // The index counts skipped channels too, so it always equals the channel's hardware
            // position.
            int index = 0;
            foreach (AnalogOutputChannel channel in _channels)
            {
                if (channel.LastValue == null)
                {
                    index++;
                    continue;
                }

                double min = (double)channel.MinValue;
                double max = (double)channel.MaxValue;
                // Maps the channel's value span onto its analog span; with MinValue 0, MaxValue
                // 100 and an analog range of 0 to 10, a value of 50 gives 5.
                LinearInterpolation1D factors = new LinearInterpolation1D(min, max, channel.AnalogMin, channel.AnalogMax);
                // Convert value AU to voltage [V].
                _aoDevice.Write(index, factors.GetY(channel.LastValue.Value));

                ++index;
            }
        }

        /// <summary>
        /// Creates one output channel per hardware channel from the driver's range and unit.
        /// Description takes channel 0's range text, and once any later channel differs it becomes
        /// the varying-range text and stays so, since no range text equals it.
        /// </summary>
        private List<AnalogOutputChannel> GetOutputChannels(InstantAoCtrl aoDevice)
        {
            if (aoDevice is null)
                throw new ArgumentNullException(nameof(aoDevice));

            List<AnalogOutputChannel> result = new List<AnalogOutputChannel>();
            for (int i = 0; i < aoDevice.Channels.Length; i++)
            {
                BDaqApi.AdxGetValueRangeInformation(aoDevice.Channels[i].ValueRange, 0, new StringBuilder(), out MathInterval bDaqRange, out ValueUnit unit);
                string unitName = BDaqApi.AdxEnumToString(unit);
                AnalogOutputChannel chan = new AnalogOutputChannel($"{i}", bDaqRange.Min, bDaqRange.Max);
                string rangeString = $"{chan.AnalogMin}{unitName}; {chan.AnalogMax}{unitName}";
                Log.Info($"Adding {nameof(AnalogOutputChannel)} '{chan.Name}' [{rangeString}]");
                if (i == 0)
                    Description = rangeString;
                else if (rangeString != Description)
                    Description = Strings.RangeVaries;
                result.Add(chan);
            }
            return result;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Releases nothing itself; it only throws when StopAsync has not yet cleared the
            // device.
            if (IsRunning || _aoDevice != null)
                throw new System.InvalidOperationException("Analog output must be stopped before disposing.");
        }
    }
}
