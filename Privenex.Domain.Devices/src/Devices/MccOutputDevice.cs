/*
 * Drives an MCC DAQ board's analog outputs. StartAsync opens the board and builds one channel per
 * analog output the board reports, using the configured range where one is given and the board
 * default otherwise. Flush maps each channel's last value from its value limits to its voltage
 * span, converts it to board counts and writes it to the output at the same position. Description
 * sums up the channels' voltage span while running. StopAsync only drops the board and channels
 * without calling the board, and Dispose checks that this has happened.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using Privenex.Domain.Devices.Devices.MccHelper;
using GalriNor.Types.Utilities;
using Privenex.Infrastructure;
using JetBrains.Annotations;
using MccDaq;
using Range = MccDaq.Range;
using Utils.Logger;

namespace Privenex.Domain.Devices.Devices
{
    public class MccOutputDevice : IAnalogOutputDevice
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(MccOutputDevice));

        /// <summary>
        /// Used to query the board's output capabilities and the list of supported ranges.
        /// </summary>
        private readonly MccAnalogHelper _mccAnalogLib = new MccAnalogHelper();

        /// <summary>
        /// Filled in InitializeDevice and replaced by an empty list in StopAsync.
        /// </summary>
        private IReadOnlyCollection<MccOutputChannel> _channels = new List<MccOutputChannel>();

        private MccBoard _daqBoard;

        public void SetVerboseLogging(bool isVerbose) { }

        public string Name => "MCC DAQ";

        [NotNull]
        public string Description
        {
            // Reports "N/A" while stopped, even though the last computed text is kept.
            get { return IsRunning ? _description : "N/A"; }

            private set { _description = value; }
        }

        public IReadOnlyCollection<IOutputChannel> Channels => _channels;

        public IReadOnlyCollection<IAnalogOutputChannel> AnalogChannels => _channels;

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Starts empty and is only ever assigned strings, so the getter never returns null.
        /// </summary>
        [NotNull]
        private string _description = string.Empty;

        #region IOutputDevice Implementation

        public event EventHandler<DeviceNotificationEventArgs> NotificationOccurred;

        public Task StartAsync(IOutputConfiguration configuration)
        {
            Log.Info("Starting MccOutputDevice...");

            if (!(configuration is MccOutputConfiguration mccConfiguration)) throw new ArgumentException("MccOutputConfiguration expected.");

            if (IsRunning) throw new InvalidOperationException("Analog output is already running.");

            // A non-null board here means an earlier start was not cleaned up.
            if (_daqBoard != null) throw new InvalidOperationException("DAQ board should be null.");

            if (!mccConfiguration.DeviceId.HasValue) throw new LocalizableException(Resources.Strings.ResourceManager, nameof(Resources.Strings.DeviceMustBeSelected));

            try
            {
                _daqBoard = InitializeDevice(mccConfiguration.DeviceId.Value, mccConfiguration.AnalogRanges);

                IsRunning = true;
            }
            catch (NullReferenceException ex) //Scan machine is not installed
            {
                // Only a NullReferenceException is turned into the software-not-installed message;
                // the resource key is passed as a literal string.
                throw new LocalizableException(Resources.Strings.ResourceManager, "MccDaqSoftwareNotInstalled", ex);
            }

            return Task.FromResult(0);
        }

        public Task StopAsync()
        {
            Log.Info("Stopping MccOutputDevice...");

            if (!IsRunning || _daqBoard == null) throw new InvalidOperationException("Analog output is already stopped.");

            // No call is made to the board on stop; the board and channels are simply dropped.
            _daqBoard = null;

            _channels = new List<MccOutputChannel>();

            IsRunning = false;

            return Task.FromResult(0);
        }

        #endregion

        public Range[] GetSupportedRanges()
        {
            if (!IsRunning || _daqBoard == null) throw new InvalidOperationException("Analog output must be running first!");

            return _mccAnalogLib.GetRangeList();
        }

        public void Flush()
        {
            // Does nothing while stopped instead of throwing, unlike GetSupportedRanges.
            if (!IsRunning || _daqBoard == null) return;

            var channelIndex = 0;

            foreach (var channel in _channels)
            {
                // Channels with no value are skipped, but the index still advances so it keeps
                // matching the channel's position in the list.
                if (channel.LastValue == null)
                {
                    channelIndex++;
                    continue;
                }

                // Convert to DAQ values
                var engToDaq = new LinearInterpolation1D((double)channel.MinValue, (double)channel.MaxValue, channel.AnalogMin, channel.AnalogMax);
                // Converts the mapped voltage to board counts within the channel's range.
                _daqBoard.FromEngUnits(channel.AnalogRange, (float) engToDaq.GetY(channel.LastValue.Value), out var countsReal);

                // Writes the counts to the output whose number equals the channel's position in
                // the list.
                _daqBoard.AOut(channelIndex, channel.AnalogRange, countsReal);

                channelIndex++;
            }
        }

        public void Dispose()
        {
            if (IsRunning || _daqBoard != null) throw new InvalidOperationException("Analog output must be stopped before disposing.");
        }

        #region Other Methods

        private MccBoard InitializeDevice(int deviceId, IReadOnlyList<Range?> analogRanges)
        {
            var daqBoard = new MccBoard(deviceId);

            // Get supported analog output properties
            var analogChannelCount = _mccAnalogLib.FindAnalogChansOfType(daqBoard, (int)FunctionType.AoFunction, out _, out var defaultRange, out var _, out var _);

            if (analogChannelCount == 0) throw new LocalizableException(Resources.Strings.ResourceManager, nameof(Resources.Strings.MccDaqNoAnalogOutputs));

            var channels = new List<MccOutputChannel>();

            // Setup channels
            for (var i = 0; i < analogChannelCount; i++)
            {
                // For example, with 4 outputs and a list of two ranges whose second entry is null,
                // output 0 uses its configured range and outputs 1 to 3 use the default.
                var daqRange = i < analogRanges.Count
                    ? (analogRanges[i] ?? defaultRange)
                    : defaultRange;

                // Range depends on the analog channel

                var rangeVolts = MccAnalogHelper.GetRangeVolts(daqRange);

                var channel = new MccOutputChannel($"{i}", rangeVolts.Start, rangeVolts.End, daqRange);

                // Text of the form "min V; max V", used both in the log and for Description.
                var channelDescription = $"{channel.AnalogMin}V; {channel.AnalogMax}V";

                Log.Info($"Adding MccOutputChannel '{channel.Name}' [{channelDescription}]");

                // The first channel sets Description; any later channel with a different span
                // replaces it with the range-varies text.
                if (i == 0)
                {
                    Description = channelDescription;
                }
                else if (channelDescription != _description)
                {
                    Description = Resources.Strings.RangeVaries;
                }

                channels.Add(channel);
            }

            _channels = channels;

            return daqBoard;
        }

        #endregion
    }
}
