/*
 * Drives SyncApp's connection manager and device classes against the serial unit and TCP peers
 * defined in Peers.cs. Each session test opens connections through AppConnectionsManager, which
 * identifies the device from its DEV answer. The test then executes commands or queries and
 * injects unit lines or refusals. Finally it closes the connections and compares the exact command
 * sequence the unit received. Other tests cover the Privenex version handshake, which status
 * replies the stop and start commands accept, and saving and loading configuration files.
 */
using System.Net;
using System.Net.Sockets;
using Serilog;
using SyncApp.Domain.Commands.Privenex;
using SyncApp.Domain.Commands.Synchron;
using SyncApp.Domain.Commands.Synchron.Parameters;
using SyncApp.Domain.Commands.WirelessSync;
using SyncApp.Domain.Configurations.Synchron;
using SyncApp.Domain.Configurations.WirelessSync;
using SyncApp.Domain.Devices;
using SyncApp.Domain.Managers;
using SyncApp.Domain.Services;
using SyncApp.Domain.Services.Connections;
using Xunit;

namespace SyncApp.Domain.Tests;

public class SyncAppDomainTests
{
    const string SynchronId = "DORRIRO SYNC BOX NG", MasterId = "DORRIRO RF PULSE SYNC MASTER", SlaveId = "DORRIRO RF PULSE SYNC SLAVE";
    static readonly ILogger Log = Serilog.Core.Logger.None;
    static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// xUnit builds a new class instance per test, so each test gets its own manager.
    /// </summary>
    readonly AppConnectionsManager _manager = new(Log);

    /// <summary>
    /// Opens the device link first, which identifies the unit, and opens the Privenex link only
    /// when an end point is given.
    /// </summary>
    async Task<AppConnections> OpenSession(Unit unit, string privenexEndPoint = null)
    {
        var connections = new AppConnections { DevicePortName = unit.PortName };
        await _manager.OpenDeviceConnectionAsync(connections);
        connections.PrivenexEndPoint = privenexEndPoint;
        if (privenexEndPoint != null) await _manager.OpenPrivenexConnectionAsync(connections);
        return connections;
    }

    [Fact]
    public async Task UnknownAnswerIsNoDevice()
    {
        // An identification string matching none of the known devices makes opening fail and
        // leaves both device fields null.
        using var unit = new Unit("DORRIRO OTHER BOX");
        var connections = new AppConnections { DevicePortName = unit.PortName };
        await Assert.ThrowsAsync<InvalidOperationException>(() => _manager.OpenDeviceConnectionAsync(connections));
        Assert.Null(connections.Device);
        Assert.Null(connections.DeviceConnection);
    }

    /// <summary>
    /// Each device type sends its own closing command when the connections close: STP, CSP 0 or RDY
    /// 0.
    /// </summary>
    [Theory]
    [InlineData(SynchronId, "Synchron", "STP")]
    [InlineData(MasterId, "Wireless Sync Master", "CSP 0")]
    [InlineData(SlaveId, "Wireless Sync Slave", "RDY 0")]
    public async Task OpensAndClosesDeviceSession(string id, string name, string closingCommand)
    {
        using var unit = new Unit(id);
        var connections = await OpenSession(unit);
        var device = (DeviceBase)connections.Device;
        Assert.Equal(name, device.Name);
        // The unit's default VER HW:3 SW:12 reply is turned into this two-line text.
        Assert.Equal("Hardware version: 3.\nSoftware version: 12.", await device.QueryVersionAsync());
        await device.ResetDeviceAsync();
        // The first reset got the default RST <ok>. The second gets this refusal and throws, yet
        // its RST is still logged by the unit.
        unit.Replies["RST"] = "RST <nok>";
        await Assert.ThrowsAsync<InvalidOperationException>(device.ResetDeviceAsync);
        await _manager.CloseConnectionsAsync(connections);
        Assert.Null(connections.Device);
        Assert.Equal(["DEV", "VER", "RST", "RST", closingCommand], unit.Received);
    }

    [Fact]
    public async Task SynchronTriggersAndForwardsFrequencyToPrivenex()
    {
        using var unit = new Unit(SynchronId);
        // For the Synchron the end point is a bare port number and the manager listens on it, so
        // the test connects as the client.
        int port = FreePort();
        var connections = await OpenSession(unit, port.ToString());
        var device = (SynchronDevice)connections.Device;
        var server = (TcpServerConnection)connections.PrivenexConnection;
        using var privenex = new TcpClient();
        await privenex.ConnectAsync(IPAddress.Loopback, port);
        var reader = new StreamReader(privenex.GetStream());
        // Messages sent before the server has accepted the client would have no receiver.
        Assert.True(SpinWait.SpinUntil(() => server.HasClient, Timeout));
        // As the control panel does: each detected frequency goes out on the Privenex link.
        device.FrequencyDetected += (_, hz) => server.SendAsync($"{hz}");
        var outOfRange = new TaskCompletionSource();
        device.FrequencyOutOfRangeDetected += (_, _) => outOfRange.TrySetResult();

        await device.ExecuteCommandAsync(new SetVoltageRange(SynchronVoltageRange.Bip5Volts));
        await device.ExecuteCommandAsync(new SetCameraFrameRate(50));
        await device.ExecuteCommandAsync(new SetPositivePeakMode(2));
        await device.ExecuteCommandAsync(new SetFrequencyMode(25.5));
        unit.Replies["TMD"] = "TMD <nok>";
        await Assert.ThrowsAsync<InvalidOperationException>(() => device.ExecuteCommandAsync(new SetTimeMode(60)));
        // The unit's FREQ: 500 line reaches the connected client as 50, the value
        // FrequencyDetected passes on.
        unit.Push("FREQ: 500");
        Assert.Equal("50", await reader.ReadLineAsync().WaitAsync(Timeout));
        // A FLR <nok> line raises FrequencyOutOfRangeDetected.
        unit.Push("FLR <nok>");
        await outOfRange.Task.WaitAsync(Timeout);
        await _manager.CloseConnectionsAsync(connections);

        // The parameter commands appear as RNG 2, CAM 50, POS 2 and FMD 25.5. The refused TMD 60
        // was still sent, and closing adds STP.
        Assert.Equal(["DEV", "RNG 2", "CAM 50", "POS 2", "FMD 25.5", "TMD 60", "STP"], unit.Received);
        Assert.Null(connections.PrivenexConnection);
    }

    [Fact]
    public async Task WirelessSyncMasterRunsMeasurementWithPrivenex()
    {
        using var unit = new Unit(MasterId);
        using var peer = new PrivenexPeer();
        var connections = await OpenSession(unit, peer.EndPoint);
        var device = (WirelessSyncMasterDevice)connections.Device;
        // Sends Privenex JSON commands over the client link the manager opened, numbering them
        // through tn.
        var privenex = new PrivenexCommandExecutor((TcpClientConnection)connections.PrivenexConnection);
        var progress = new TaskCompletionSource<(int, int, int)>();
        device.PulseInfoNotification += (_, info) => progress.TrySetResult(info);
        var done = new TaskCompletionSource();
        device.PulseGenerationStopped += (_, _) => done.TrySetResult();

        await privenex.StartMeasurementAsync();
        // Goes out as ACP 1|10|5; the unit's default reply to ACP is CSP <start>.
        await device.ExecuteCommandAsync(new SetPrivenexContinuousPulseMode(true, 10, 5));
        // A CPI line is split at | into the three values of PulseInfoNotification.
        unit.Push("CPI 3000|1000|3");
        Assert.Equal((3000, 1000, 3), await progress.Task.WaitAsync(Timeout));
        // A CSP <done> line raises PulseGenerationStopped.
        unit.Push("CSP <done>");
        await done.Task.WaitAsync(Timeout);
        // A refused ACP fails, and the panel stops Privenex again.
        unit.Replies["ACP"] = "CSP <nok>";
        await Assert.ThrowsAsync<InvalidOperationException>(() => device.ExecuteCommandAsync(new SetPrivenexContinuousPulseMode(true, 10, 5)));
        await privenex.StopMeasurementAsync();

        // Each "Slave adr:" entry becomes one "Slave device ID:" line; a reply without entries
        // gives the no-slaves text.
        unit.Replies["GLS"] = "GLS Slave adr: 0x1A Slave adr: 0x2B";
        Assert.Equal("Slave device ID: 0x1A.\nSlave device ID: 0x2B.", await device.ExecuteQueryAsync(new QuerySlaveList()));
        unit.Replies["GLS"] = "GLS No connected slaves";
        Assert.Equal("No connected slave devices.", await device.ExecuteQueryAsync(new QuerySlaveList()));
        unit.Replies["TLQ"] = "TLQ Slave adr: 0x1A success rate: 98.5";
        Assert.Equal("Slave: 0x1A, Quality: 98.5%.", await device.ExecuteQueryAsync(new QueryLinkQuality()));
        await _manager.CloseConnectionsAsync(connections);

        // Closing the master sends CSP 0 after the two ACP attempts and the three queries.
        Assert.Equal(["DEV", "ACP 1|10|5", "ACP 1|10|5", "GLS", "GLS", "TLQ", "CSP 0"], unit.Received);
        // The version query carries no tn, while start and stop get 1 and 2. Closing sends another
        // stop with tn 1.
        Assert.Equal([
            "{\"name\":\"privenexGetApiVersion\"}", "{\"name\":\"privenexStartTest\",\"tn\":1}",
            "{\"name\":\"privenexStopTest\",\"tn\":2}", "{\"name\":\"privenexStopTest\",\"tn\":1}"], peer.Received);
    }

    [Fact]
    public async Task WirelessSyncSlaveStartsPrivenexOnRequest()
    {
        using var unit = new Unit(SlaveId);
        using var peer = new PrivenexPeer();
        var connections = await OpenSession(unit, peer.EndPoint);
        var device = (WirelessSyncSlaveDevice)connections.Device;
        var privenex = new PrivenexCommandExecutor((TcpClientConnection)connections.PrivenexConnection);
        var requested = new TaskCompletionSource();
        device.StartPrivenexMeasurementRequested += (_, _) => requested.TrySetResult();

        // An AGR line from the unit raises StartPrivenexMeasurementRequested.
        unit.Push("AGR");
        await requested.Task.WaitAsync(Timeout);
        await privenex.StartMeasurementAsync();
        await device.ExecuteCommandAsync(new SendPrivenexReadyNotification(true));
        unit.Replies["INF"] = "INF RF_ID: 1A2B Device_temp: 36.5";
        Assert.Equal("RF_ID: 1A2B.\nTemperature: 36.5 °C.", await device.QueryDeviceInfoAsync());
        await _manager.CloseConnectionsAsync(connections);

        // SendPrivenexReadyNotification(true) goes out as RDY 1, and closing the slave sends RDY
        // 0.
        Assert.Equal(["DEV", "RDY 1", "INF", "RDY 0"], unit.Received);
        // Only presence is checked here, not the whole sequence of Privenex requests.
        Assert.Contains("{\"name\":\"privenexStartTest\",\"tn\":1}", peer.Received);
    }

    [Fact]
    public async Task RefusedApiVersionClosesPrivenexLink()
    {
        using var unit = new Unit(MasterId);
        // A bare listener plays Privenex, so the test can answer the handshake itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var connections = await OpenSession(unit);
        connections.PrivenexEndPoint = $"127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        // Not awaited yet, because opening waits for the version reply written below.
        var open = _manager.OpenPrivenexConnectionAsync(connections);
        using var privenex = await listener.AcceptTcpClientAsync();
        var reader = new StreamReader(privenex.GetStream());
        Assert.Equal("{\"name\":\"privenexGetApiVersion\"}", await reader.ReadLineAsync().WaitAsync(Timeout));
        // A Privenex without this API answers the version query with an error status.
        await privenex.GetStream().WriteAsync("{\"code\":1,\"message\":null,\"name\":\"status\",\"tn\":0}\r\n"u8.ToArray());
        // Opening fails, no Privenex connection is kept, and the socket is closed, so the next
        // read returns null.
        await Assert.ThrowsAsync<InvalidOperationException>(() => open);
        Assert.Null(connections.PrivenexConnection);
        Assert.Null(await reader.ReadLineAsync().WaitAsync(Timeout));
        // Closing still succeeds with only the device connection open.
        await _manager.CloseConnectionsAsync(connections);
        listener.Stop();
    }

    /// <summary>
    /// Stop accepts code 0 with the matching tn 7, or code 170 with either listed message; start
    /// accepts only code 0 with tn 7. For example (170, "Computation is not running.", 7) passes
    /// stop but fails start, and (0, null, 8) fails both.
    /// </summary>
    [Theory]
    [InlineData(0, null, 7, true)]
    [InlineData(170, "Computation is not running.", 7, true)]
    [InlineData(170, "Cannot stop recording without open cameras.", 7, true)]
    [InlineData(0, null, 8, false)]
    [InlineData(170, "Other.", 7, false)]
    public void PrivenexStopAcceptsOnlyItsOwnSuccessReplies(int code, string message, int tn, bool accepted)
    {
        // A null message is written as JSON null; any other message is written as a quoted string.
        var reply = $"{{\"code\":{code},\"message\":{(message == null ? "null" : $"\"{message}\"")},\"name\":\"status\",\"tn\":{tn}}}";
        Assert.Equal(accepted, new PrivenexStopTest(7).ValidateResponse(reply));
        Assert.Equal(accepted && code == 0, new PrivenexStartTest(7).ValidateResponse(reply));
    }

    [Fact]
    public void SavesAndLoadsSettings()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "SyncApp", "Synchron.cfg");
        var service = new ConfigurationService(Log);
        // No file exists at the fresh path yet, so loading returns defaults, whose port number is
        // 1595.
        Assert.Equal(1595, service.LoadFromFile<SynchronConfiguration>(path).SynchronPrivenexConnectionConfiguration.PortNumber);

        var synchron = new SynchronConfiguration();
        synchron.SynchronPrivenexConnectionConfiguration.PortNumber = 4000;
        synchron.SynchronControlPanelConfiguration.FunctionMode = SynchronFunctionMode.Time;
        synchron.SynchronControlPanelConfiguration.TimeS = 2.5;
        service.SaveToFile(synchron, path);
        var loaded = service.LoadFromFile<SynchronConfiguration>(path);
        Assert.Equal(4000, loaded.SynchronPrivenexConnectionConfiguration.PortNumber);
        Assert.Equal(SynchronFunctionMode.Time, loaded.SynchronControlPanelConfiguration.FunctionMode);
        Assert.Equal(2.5, loaded.SynchronControlPanelConfiguration.TimeS);

        var wireless = new WirelessSyncConfiguration();
        wireless.WirelessSyncPrivenexConnectionConfiguration.HostName = "privenex-host";
        wireless.WirelessSyncControlPanelConfiguration.PulseCount = 12;
        // The same path is overwritten with a different configuration type and read back as that
        // type.
        service.SaveToFile(wireless, path);
        var loadedWireless = service.LoadFromFile<WirelessSyncConfiguration>(path);
        Assert.Equal("privenex-host", loadedWireless.WirelessSyncPrivenexConnectionConfiguration.HostName);
        Assert.Equal(12, loadedWireless.WirelessSyncControlPanelConfiguration.PulseCount);

        // Content that cannot be read as a configuration also yields defaults, with CameraFps 50.
        File.WriteAllText(path, "not a configuration");
        Assert.Equal(50, service.LoadFromFile<SynchronConfiguration>(path).SynchronControlPanelConfiguration.CameraFps);
    }

    /// <summary>
    /// Binds port 0 to get a free port number, then releases it so the manager can listen on it.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
