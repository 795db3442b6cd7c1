// Stand-in for Advantech's Automation.BDaq (DAQNavi), which no registry here serves: a machine without the DAQNavi driver, so every control reports the driver missing.
using System;
using System.Collections.Generic;
using System.Text;

namespace Automation.BDaq
{
    public enum ErrorCode
    {
        Success = 0,
        ErrorDeviceNotExist = unchecked((int)0xE0000007)
    }

    public enum ControlState { Uninited, Idle, Ready, Running, Stopped }

    public enum ValueUnit { Kilovolt, Volt, Millivolt, Microvolt, Kiloampere, Ampere, Milliampere, Microampere, CelsiusUnit }

    public struct MathInterval
    {
        public double Min;
        public double Max;
    }

    public class DeviceInformation
    {
        public DeviceInformation(int deviceNumber) => DeviceNumber = deviceNumber;

        public int DeviceNumber { get; }
    }

    public class DeviceTreeNode
    {
        public int DeviceNumber { get; set; }
        public string Description { get; set; }
    }

    public class BfdAiEventArgs : EventArgs
    {
        public int Offset { get; set; }
        public int Count { get; set; }
    }

    public static class BDaqApi
    {
        private const string DriverLibrary = "biodaq";

        public static ErrorCode AdxGetValueRangeInformation(ValueRange range, int descriptionSize, StringBuilder description, out MathInterval interval, out ValueUnit unit) =>
            throw new DllNotFoundException(DriverLibrary);

        public static string AdxEnumToString(Enum value) => throw new DllNotFoundException(DriverLibrary);
    }

    /// <summary>
    /// Every control loads the driver when it is created; with no driver installed that fails.
    /// </summary>
    public abstract class DaqCtrlBase : IDisposable
    {
        protected DaqCtrlBase()
        {
            throw new DllNotFoundException("Unable to load the DAQNavi driver library 'biodaq'.");
        }

        public IList<DeviceTreeNode> SupportedDevices { get; } = new List<DeviceTreeNode>();
        public DeviceInformation SelectedDevice { get; set; }
        /// <summary>
        /// Fixed values here, while the DAQNavi control reports whether a device is set up, its
        /// state and its channel count from the selected device.
        /// </summary>
        public bool Initialized => false;
        public ControlState State => ControlState.Uninited;
        public int ChannelCount => 0;

        /// <summary>
        /// Returns the error without reading the file, where DAQNavi loads the device settings from
        /// the profile.
        /// </summary>
        public ErrorCode LoadProfile(string profilePath) => ErrorCode.ErrorDeviceNotExist;

        protected virtual void DeinitializeControl()
        {
        }

        protected virtual void Dispose(bool disposing) => DeinitializeControl();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public class AoChannel
    {
        public ValueRange ValueRange { get; set; }
    }

    public class AiChannel
    {
        public int LogicalNumber { get; set; }
        public ValueRange ValueRange { get; set; }
    }

    public class AoFeatures
    {
        public ValueRange[] ValueRanges { get; } = Array.Empty<ValueRange>();
    }

    public class InstantAoCtrl : DaqCtrlBase
    {
        public AoChannel[] Channels { get; } = Array.Empty<AoChannel>();
        public AoFeatures Features { get; } = new AoFeatures();

        public ErrorCode Write(int channel, double value) => ErrorCode.ErrorDeviceNotExist;
    }

    public class ConversionSettings
    {
        public double ClockRate { get; set; }
        public int ChannelStart { get; set; }
        public int ChannelCount { get; set; }
    }

    public class RecordSettings
    {
        public int SectionLength { get; set; }
        public int SectionCount { get; set; }
    }

    public class WaveformAiCtrl : DaqCtrlBase
    {
        public AiChannel[] Channels { get; } = Array.Empty<AiChannel>();
        public ConversionSettings Conversion { get; } = new ConversionSettings();
        public RecordSettings Record { get; } = new RecordSettings();

        /// <summary>
        /// No code here raises these events; the DAQNavi control raises them during a buffered
        /// acquisition.
        /// </summary>
        public event EventHandler<BfdAiEventArgs> DataReady;
        public event EventHandler<BfdAiEventArgs> Overrun;
        public event EventHandler<BfdAiEventArgs> Stopped;

        public ErrorCode Prepare() => ErrorCode.ErrorDeviceNotExist;
        public ErrorCode Start() => ErrorCode.ErrorDeviceNotExist;
        public ErrorCode Stop() => ErrorCode.ErrorDeviceNotExist;

        public ErrorCode GetData(int count, double[] data, int timeout, out int returned)
        {
            returned = 0;
            return ErrorCode.ErrorDeviceNotExist;
        }
    }
}
