/*
 * Plays the two far ends that SyncApp talks to, so tests can drive it over real ports. Unit runs
 * socat to create a linked pair of pseudo-terminals and hands one path to the application. A
 * background thread answers each line arriving on the other path and logs what it receives.
 * PrivenexPeer listens on a loopback port, accepts one client and answers each JSON line with a
 * version or status reply, also logging requests. Tests read Received afterwards to check which
 * commands went out and in what order.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace SyncApp.Domain.Tests;

/// <summary>
/// A stand-in unit on the far end of a socat pty pair: answers DEV with its ID string, VER,
/// "CMD ..." with "CMD &lt;ok&gt;" (or a reply set in Replies), and pushes lines on demand.
/// </summary>
sealed class Unit : IDisposable
{
    readonly string _dir = Directory.CreateTempSubdirectory("unit").FullName;
    readonly Process _socat;
    readonly SerialPort _port;
    public string PortName => Path.Combine(_dir, "app");
    public ConcurrentQueue<string> Received { get; } = new();
    public ConcurrentDictionary<string, string> Replies { get; } = new();

    public Unit(string id)
    {
        var unitSide = Path.Combine(_dir, "unit");
        _socat = Process.Start("socat", $"pty,raw,echo=0,link={PortName} pty,raw,echo=0,link={unitSide}");
        // Waits up to 5 s for socat to create both links before the unit side is opened.
        SpinWait.SpinUntil(() => File.Exists(PortName) && File.Exists(unitSide), 5000);
        _port = new SerialPort(unitSide, 115200) { NewLine = "\r\n" };
        _port.Open();
        // These are only defaults: tests may overwrite entries at any time, and the responder
        // thread looks them up for each line.
        Replies["DEV"] = id;
        Replies["VER"] = "VER HW:3 SW:12";
        Replies["ACP"] = "CSP <start>";
        Replies["CSP"] = "CSP <stop>";
        new Thread(Respond) { IsBackground = true }.Start();
    }

    void Respond()
    {
        try
        {
            while (true)
            {
                var line = _port.ReadLine();
                Received.Enqueue(line);
                var name = line.Split(' ')[0];
                // Picks the reply by the first word. A Replies entry wins; for RDY the whole line
                // plus " <ok>" is sent (RDY 1 gives RDY 1 <ok>); otherwise the word plus " <ok>"
                // (RNG 2 gives RNG <ok>).
                Push(Replies.TryGetValue(name, out var reply) ? reply : name == "RDY" ? $"{line} <ok>" : $"{name} <ok>");
            }
        }
        catch (Exception) { } // port closed
    }

    public void Push(string line) => _port.WriteLine(line);

    public void Dispose()
    {
        // Closing the port first makes the pending ReadLine throw, which ends the responder thread
        // before socat is killed and the link folder deleted.
        _port.Close();
        _socat.Kill();
        _socat.WaitForExit();
        Directory.Delete(_dir, true);
    }
}

/// <summary>
/// The Privenex side on 127.0.0.1: answers the API's JSON lines as a running Privenex does.
/// </summary>
sealed class PrivenexPeer : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port; EndPoint reports the one actually bound.
    /// </summary>
    readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    public ConcurrentQueue<string> Received { get; } = new();
    public string EndPoint => $"127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}";

    public PrivenexPeer()
    {
        _listener.Start();
        // Serve runs unawaited and handles only the first client to connect.
        _ = Serve();
    }

    async Task Serve()
    {
        using var client = await _listener.AcceptTcpClientAsync();
        var reader = new StreamReader(client.GetStream());
        var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
        while (await reader.ReadLineAsync() is { } line)
        {
            Received.Enqueue(line);
            // Copies the request's transaction number into the status reply, so "tn":2 comes back
            // as "tn":2. GetApiVersion requests get the version object instead.
            var tn = Regex.Match(line, "\"tn\":(\\d+)").Groups[1].Value;
            await writer.WriteLineAsync(line.Contains("GetApiVersion")
                ? "{\"majorVersion\":1,\"minorVersion\":0}"
                : $"{{\"code\":0,\"message\":null,\"name\":\"status\",\"tn\":{tn}}}");
        }
    }

    public void Dispose() => _listener.Stop();
}
