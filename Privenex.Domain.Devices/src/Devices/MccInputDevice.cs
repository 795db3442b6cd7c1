/*
 * Reads an MCC DAQ board's analog inputs by running a continuous background scan into a native
 * buffer and converting the newest samples to engineering units when asked. StartAsync creates the
 * board and its channel list in InitializeDevice, which also allocates a 16- or 32-bit buffer to
 * match the board's resolution. It then starts the scan, and if that step fails it releases the
 * scan and board again. ReadChannels polls the scan status, copies the buffer into a managed array
 * and updates each channel, resetting channel values on any error. StopAsync, through ReleaseScan,
 * stops the scan, frees the native buffer and clears all state so the device can start again;
 * Dispose only checks that this has happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using Privenex.Domain.Devices.Devices.MccHelper;
using Privenex.Infrastructure;
using MccDaq;
using Range = MccDaq.Range;
using MoreLinq;
using Utils.Logger;

namespace Privenex.Domain.Devices.Devices
{
    public class MccInputDevice : IInputDevice
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(MccInputDevice));

        /// <summary>
        /// Used to query the board's analog capabilities and the list of supported ranges.
        /// </summary>
        private readonly MccAnalogHelper _mccAnalogLib = new MccAnalogHelper();

        /// <summary>
        /// Replaced in InitializeDevice and reset to an empty list in ReleaseScan.
        /// </summary>
        private IReadOnlyCollection<MccInputChannel> _channels = new List<MccInputChannel>();

        private const int SampleCountPerChannel = 1;

        private MccBoard _daqBoard;

        /// <summary>
        /// -1 means no buffer is allocated; otherwise it holds the number of channels used, one
        /// value per channel.
        /// </summary>
        private int _bufferSize = -1;

        /// <summary>
        /// Only one of the two arrays is non-null at a time, chosen by the board's resolution;
        /// ReadChannels picks its path by checking which one is set.
        /// </summary>
        private uint[] _buffer32;

        private ushort[] _buffer16;

        /// <summary>
        /// Native buffer that the background scan writes into; allocated in InitializeDevice and
        /// freed in ReleaseScan.
        /// </summary>
        private IntPtr _memHandle;

        /// <summary>
        /// True once the scan is confirmed running; ReadChannels clears it when the status is no
        /// longer running and from then on returns without reading until the device is restarted.
        /// </summary>
        private bool _isScanning;

        public void SetVerboseLogging(bool isVerbose) { }

        public string Name => "MCC Analog Input";

        public bool IsRunning { get; private set; }

        public IReadOnlyCollection<IInputChannel> Channels => _channels;

        public bool IsAnalog { get; } = true;

        #region IInputDevice Implementation

        public event EventHandler<DeviceNotificationEventArgs> NotificationOccurred;

        public Task StartAsync(IInputConfiguration configuration)
        {
            Log.Info("Starting MccInputDevice...");

            if (!(configuration is MccInputConfiguration mccConfiguration)) throw new ArgumentException("MccInputConfiguration expected.");

            if (IsRunning) throw new InvalidOperationException("Analog input is already running.");

            // A non-null board here means an earlier start was not cleaned up.
            if (_daqBoard != null) throw new InvalidOperationException("DAQ board should be null.");

            if (!mccConfiguration.DeviceId.HasValue) throw new LocalizableException(Resources.Strings.ResourceManager, nameof(Resources.Strings.DeviceMustBeSelected));

            // Only a NullReferenceException is turned into the software-not-installed message;
            // every other exception propagates unchanged.
            try
            {
                var channelConfigurations = mccConfiguration.GetChannels();

                // Initialize device
                _daqBoard = InitializeDevice(mccConfiguration.DeviceId.Value, channelConfigurations);

                // Start background scan
                try
                {
                    StartBackgroundScan(mccConfiguration.TotalSampleRate);
                }
                catch
                {
                    // Stops the scan, frees the buffer and nulls the board, so a later StartAsync
                    // passes the null-board check.
                    ReleaseScan();
                    throw;
                }

                // Set only after the scan is confirmed running.
                IsRunning = true;
            }
            catch (NullReferenceException ex) //Scan machine is not installed
            {
                throw new LocalizableException(Resources.Strings.ResourceManager, nameof(Resources.Strings.MccDaqSoftwareNotInstalled), ex);
            }

            return Task.FromResult(0);
        }

        public Task StopAsync()
        {
            Log.Info("Stopping MccInputDevice...");

            if (!IsRunning || _daqBoard == null) throw new InvalidOperationException("Analog input is already stopped.");

            // Clears the board and channels as well, so Channels is empty after stopping.
            ReleaseScan();

            IsRunning = false;

            _isScanning = false;

            return Task.FromResult(0);
        }

        private void ReleaseScan()
        {
            // Stop and free failures are logged as warnings, not thrown, so the fields below are
            // always reset.
            var errorInfo = _daqBoard.StopBackground(FunctionType.AiFunction);

            if (errorInfo.Value != ErrorInfo.ErrorCode.NoErrors) Log.Warn($"Stop background operation failed: {errorInfo.Message}");

            errorInfo = MccService.WinBufFreeEx(_memHandle);

            if (errorInfo.Value != ErrorInfo.ErrorCode.NoErrors) Log.Warn($"Release memory buffer failed: {errorInfo.Message}");

            _memHandle = IntPtr.Zero;

            _daqBoard = null;

            _buffer32 = null;

            _buffer16 = null;

            _bufferSize = -1;

            _channels = new List<MccInputChannel>();
        }

        #endregion

        public Range[] GetSupportedRanges()
        {
            if (!IsRunning || _daqBoard == null) throw new InvalidOperationException("Analog input must be running first!");

            return _mccAnalogLib.GetRangeList();
        }

        public void ReadChannels()
        {
            // Throws when stopped, but once running and the scan has halted it returns silently
            // below.
            if (!IsRunning || _daqBoard == null || (_buffer16 == null && _buffer32 == null)) throw new InvalidOperationException("Analog input must be running to read channels.");

            // After a halted scan the channels keep the reset values from the poll that detected
            // it.
            if (!_isScanning) return;

            // The third status value is used below as the buffer position to copy from.
            ErrorInfo errorInfo = _daqBoard.GetStatus(out var status, out var _, out var curCount, FunctionType.AiFunction);

            //in case of error, reset values and return
            if (ResetChannelsIfErrorCode(errorInfo)) return;

            // A scan that is no longer running is treated as an error: every value is reset and
            // polling stops.
            if (status != (short)DaqStatus.Running)
            {
                Log.Warn($"MCC value readout failed. Background operation status is not running: {status}");

                //in case of error, reset values and return
                _channels.ForEach(ch => ch.ResetValue());

                _isScanning = false;

                return;
            }

            if (_buffer32 != null)
            {
                // Copies _channels.Count values, one per channel, from the native buffer into the
                // managed array.
                errorInfo = MccService.WinBufToArray32(_memHandle, _buffer32, curCount, _channels.Count);
                if (ResetChannelsIfErrorCode(errorInfo)) return;
            }
            else if (_buffer16 != null)
            {
                errorInfo = MccService.WinBufToArray(_memHandle, _buffer16, curCount, _channels.Count);
                if (ResetChannelsIfErrorCode(errorInfo)) return;
            }

            int valueIndex = 0;
            // The first channel's range converts every channel, matching the single range the scan
            // was started with.
            var range = _channels.First().AnalogRange;


            //Read all values from buffer
            foreach (var channel in _channels)
            {
                // valueIndex follows channel order, which matches the scan order of channels 0 to
                // Count-1.
                if (_buffer32 != null)
                {
                    errorInfo = _daqBoard.ToEngUnits32(range, _buffer32[valueIndex], out var engUnits);
                    channel.UpdateLastValueFromAnalogValue(engUnits);
                }
                else if (_buffer16 != null)
                {
                    errorInfo = _daqBoard.ToEngUnits(range, _buffer16[valueIndex], out var engUnits);
                    channel.UpdateLastValueFromAnalogValue(engUnits);
                }

                // On a conversion error the channel is reset after the update, so it ends with no
                // value.
                if (errorInfo.Value != ErrorInfo.ErrorCode.NoErrors)
                {
                    Log.Warn($"MCC value readout failed: {errorInfo.Message}");
                    channel.ResetValue();
                }

                valueIndex++;
            }
        }

        public void Dispose()
        {
            // Only checks state and releases nothing, so StopAsync must already have freed the
            // buffer.
            if (IsRunning || _daqBoard != null) throw new InvalidOperationException("Analog input must be stopped before disposing.");
        }

        #region Other Methods

        private MccBoard InitializeDevice(int deviceId, IList<AnalogInputChannelConfiguration> channelConfigurations)
        {
            var daqBoard = new MccBoard(deviceId);

            // Get supported analog input properties
            var analogChannelCount = _mccAnalogLib.FindAnalogChansOfType(daqBoard, (int)FunctionType.AiFunction, out var resolution, out var range, out var _, out var _);

            // Thrown before any buffer is allocated.
            if (analogChannelCount == 0) throw new LocalizableException(Resources.Strings.ResourceManager, nameof(Resources.Strings.MccDaqNoAnalogInputs));

            var channels = new List<MccInputChannel>();

            // For example, a board with 8 inputs and 3 configured channels uses 3 channels and a
            // 3-value buffer.
            var channelsUsed = Math.Min(analogChannelCount, channelConfigurations.Count);

            _bufferSize = channelsUsed;

            // A resolution of 18 bits, for example, needs the 32-bit buffer; 16 bits or less uses
            // the 16-bit one.
            if (resolution > 16) //based on scanning options, buffer can be 16 or 32 bits
            {
                _buffer32 = new uint[channelsUsed];
                _memHandle = MccService.WinBufAlloc32Ex(_bufferSize);
            }
            else
            {
                _buffer16 = new ushort[channelsUsed];
                _memHandle = MccService.WinBufAllocEx(_bufferSize);
            }

            for (var i = 0; i < channelsUsed; i++)
            {
                var minDigitalValue = channelConfigurations[i].MinDigitalValue;
                var maxDigitalValue = channelConfigurations[i].MaxDigitalValue;

                // A configured range wins; otherwise the board's default range is used.
                var selectedRange = channelConfigurations[i].AnalogRange ?? range;

                var rangeVolts = MccAnalogHelper.GetRangeVolts(selectedRange);

                // Channels are named by index, with their voltage span taken from the range and
                // their digital limits from the configuration.
                var channel = new MccInputChannel($"{i}", rangeVolts.Start, rangeVolts.End, minDigitalValue, maxDigitalValue, selectedRange);

                channels.Add(channel);
            }

            _channels = channels;

            return daqBoard;
        }

        private void StartBackgroundScan(int totalSampleRate)
        {
            if (_daqBoard == null) throw new InvalidOperationException("MCC analog input must be running.");

            // Integer division: a total of 1000 over 3 channels gives 333 per channel.
            var sampleRatePerChannel = totalSampleRate / _channels.Count;

            var analogRange = _channels.First().AnalogRange;

            var scanOptions = ScanOptions.Background | ScanOptions.Continuous;

            // Background and Continuous make the call return at once while the board keeps
            // refilling the buffer; the rate is passed by ref so the board can write back the rate
            // it uses.
            var errorInfo = _daqBoard.AInScan(0, _channels.Count - 1, _bufferSize, ref sampleRatePerChannel, analogRange, _memHandle, scanOptions);

            if (errorInfo.Value != ErrorInfo.ErrorCode.NoErrors) throw new InvalidOperationException($"Start AInScan failed: {errorInfo.Message}");

            // The status is checked right away so a scan that failed silently is reported as an
            // exception.
            _daqBoard.GetStatus(out var status, out var _, out var _, FunctionType.AiFunction);

            if (status != (short)DaqStatus.Running) throw new InvalidOperationException("AInScan is not running.");

            _isScanning = true;
        }

        /// <summary>
        /// Returns true after logging and resetting every channel, so callers can return early.
        /// </summary>
        private bool ResetChannelsIfErrorCode(ErrorInfo errorInfo)
        {
            if (errorInfo.Value != ErrorInfo.ErrorCode.NoErrors)
            {
                Log.Warn($"MCC value readout failed: {errorInfo.Message}");

                _channels.ForEach(ch => ch.ResetValue());

                return true;
            }

            return false;
        }

        #endregion
    }
}
