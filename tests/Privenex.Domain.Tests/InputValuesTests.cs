/*
 * Tests the two input value providers. The recorded provider replays values by frame index from a
 * TSV reader, replaced here by a local class that returns a fixed header and fixed rows. The
 * device provider reads every device's channels on each update and tares the selected channels to
 * their first reading. Both write into a dictionary the caller owns, keyed by value id. An id that
 * the source lacks gets a null value.
 */
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Utilities;
using Xunit;

namespace Privenex.Domain.Tests;

public class InputValuesTests
{
    private static readonly ProbeValueId Force = ProbeValueId.CreateForInput("Dev", "Force");
    private static readonly ProbeValueId Missing = ProbeValueId.CreateForInput("Dev", "Missing");

    // The persistence part reads the TSV file; this reader hands over what such a file holds.
    private sealed class Recorded : ITsvDataFileFactory, ITsvValuesReader
    {
        public ITsvValuesWriter CreateWriter(string filePath, string decimalSeparator, bool flushEveryLine) => throw new NotSupportedException();
        public ITsvValuesReader CreateReader(string filePath) => this;
        /// <summary>
        /// The second header column is Force's probe id, and the first column belongs to a channel
        /// that is not requested.
        /// </summary>
        public string[] ReadValuesHeader() => new[] { "Dev / Pos", Force.ProbeId };
        /// <summary>
        /// Row 1 gives Force 5 from the second column, and row 2 has null there.
        /// </summary>
        public Dictionary<long, double?[]> ReadAllValues() => new() { [1] = new double?[] { 7, 5 }, [2] = new double?[] { 8, null } };
        public void Dispose() { }
    }

    [Fact]
    public void RecordedInputValuesProvider_ReplaysTheValuesOfEachFrame()
    {
        // GetTempFileName creates the file, so the provider below finds an existing path, unlike
        // the ".none" path further down.
        var file = Path.GetTempFileName();
        using var provider = new RecordedInputValuesProvider(new[] { Force, Missing }, new Recorded(), file);
        var values = new Dictionary<ProbeValueId, ComputedValue>();

        provider.UpdateLastValues(1, values);
        Assert.Equal(5, values[Force].Value);
        Assert.Null(values[Missing].Value);
        // Frame 3 has no row, so Force becomes null and does not keep its last value.
        provider.UpdateLastValues(3, values);
        Assert.Null(values[Force].Value);
        // A file path that does not exist makes the constructor throw InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new RecordedInputValuesProvider(new[] { Force }, new Recorded(), file + ".none"));
        // A custom value id is rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => new RecordedInputValuesProvider(new[] { ProbeValueId.CreateForCustomValue("x") }, new Recorded(), file));
    }

    private sealed class Channel : IInputChannel
    {
        public string Name => "Force";
        public string DefaultDescription => Name;
        public string DefaultUnit => "N";
        public double? LastValue { get; set; }
        public void ResetValue() => LastValue = null;
    }

    // An input device as the devices part supplies it: reading the channels takes the next sample.
    private sealed class Device : IInputDevice
    {
        public readonly Channel Channel = new();
        public Queue<double> Samples = new();
        public string Name => "Dev";
        public bool IsRunning => true;
        public bool IsAnalog => true;
        public IReadOnlyCollection<IInputChannel> Channels => new[] { Channel };
        /// <summary>
        /// Each read takes the next queued sample, so more updates than samples would throw from
        /// the empty queue.
        /// </summary>
        public void ReadChannels() => Channel.LastValue = Samples.Dequeue();
        public void SetVerboseLogging(bool isVerbose) { }
        public Task StartAsync(IInputConfiguration configuration) => Task.CompletedTask;
        public Task StopAsync() => Task.CompletedTask;
        public event EventHandler<DeviceNotificationEventArgs> NotificationOccurred { add { } remove { } }
        public void Dispose() { }
    }

    [Fact]
    public void DevicesInputValuesProvider_ReadsTheDeviceAndTaresAtStart()
    {
        var device = new Device { Samples = new Queue<double>(new[] { 10, 12.5 }) };
        var configs = new[] { new ComputedValueConfig(Force) { TareAtStart = true }, new ComputedValueConfig(Missing) };
        using var provider = new DevicesInputValuesProvider(configs, new IInputDevice[] { device }, tareSelectedChannels: true);
        var values = new Dictionary<ProbeValueId, ComputedValue>();

        provider.UpdateLastValues(0, values);
        // The first reading, 10, becomes the tare, so the value is 10 - 10 = 0. The second reading
        // gives 12.5 - 10 = 2.5.
        Assert.Equal(0, values[Force].Value);
        provider.UpdateLastValues(1, values);
        Assert.Equal(2.5, values[Force].Value);
        Assert.True(values[Force].IsTared);
        // Missing has no matching channel on the device, so its value is null.
        Assert.Null(values[Missing].Value);
    }
}
