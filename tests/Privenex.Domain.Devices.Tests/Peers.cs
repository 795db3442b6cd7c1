/*
 * Builds the device layer for the tests: a StructureMap container loaded with DevicesRegistry,
 * plus a MediatR mediator whose handlers, found in this assembly, answer device requests. Tests
 * reach devices by name through the container's locators and push one frame value through the
 * value sender factory with Send. Pty runs socat to link two pseudo-terminals. It gives the device
 * one end by path and keeps the other as a SerialPort that tests write to, read from, or answer
 * line by line on a background thread. Test parallelization is turned off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Devices.Channels;
using StructureMap;
using Utility.Messaging.Protocols.HpVideo;
using Utility.Messaging.Protocols.MercuryRt;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Privenex.Domain.Devices.Tests
{
    /// <summary>
    /// The devices as DevicesRegistry joins them, with a mediator whose handlers stand in for the
    /// application's device handlers.
    /// </summary>
    public sealed class Devices
    {
        /// <summary>
        /// The handlers below reach this container through the Devices instance the mediator holds.
        /// </summary>
        public readonly Container Container = new();

        public Devices()
        {
            // The mediator has its own service provider; registering this Devices instance lets
            // the handlers get the same container the tests use.
            var mediator = new ServiceCollection()
                .AddMediatR(c => c.RegisterServicesFromAssemblyContaining<Devices>())
                .AddSingleton(this)
                .BuildServiceProvider().GetRequiredService<IMediator>();
            // The mediator is added to the container next to the registry's devices, so devices
            // resolve it from there.
            Container.Configure(c =>
            {
                c.AddRegistry<DevicesRegistry>();
                c.For<IMediator>().Use(mediator);
            });
        }

        /// <summary>
        /// Both resolve the container's locator delegate and call it with the device name.
        /// </summary>
        public IOutputDevice Output(string name) => Container.GetInstance<OutputDeviceLocator>()(name);

        public IInputDevice Input(string name) => Container.GetInstance<InputDeviceLocator>()(name);

        /// <summary>Sends one frame's value to the named channels through RealTimeValuesSender.</summary>
        public IValuesSender Send(string deviceName, double? value, params string[] channels)
        {
            // One config per channel, all fed from the frame-id value, with the IncrementSize of
            // 0.001 that the pulse generator test relies on.
            var configs = channels.Select(ch => new OutputValueConfig(ProbeValueId.FrameId, new DeviceChannelId(deviceName, ch)) { IncrementSize = 0.001 }).ToList();
            var sender = Container.GetInstance<IValueSenderFactory>().Create(configs);
            // The value is passed under the frame id, which every config above reads from.
            sender.SendValues(new Dictionary<ProbeValueId, ComputedValue> { [ProbeValueId.FrameId] = new ComputedValue { Value = value } },
                new Dictionary<ProbeValueId, double?[]>(), null, null);
            // Returned so a caller can keep the sender and dispose it, as the HP Video test does.
            return sender;
        }

        /// <summary>
        /// Binds port 0 so the OS picks an unused port, then releases it for a device server to
        /// bind.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Spins until the condition holds, up to 5000 ms, and otherwise fails the test with "timed
        /// out".
        /// </summary>
        public static void WaitUntil(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 5000), "timed out");
    }

    /// <summary>Stands in for the application's HP Video handler: answers with the device's last values.</summary>
    public class HpVideoValuesHandler(Devices devices) : IRequestHandler<HpVideoRequestValues, HpVideoValues>
    {
        /// <summary>
        /// Casts the named output to the HP Video interface and answers with its GetLastValues.
        /// </summary>
        public Task<HpVideoValues> Handle(HpVideoRequestValues request, CancellationToken ct) =>
            Task.FromResult(((IHpVideoOutputDevice)devices.Output(OutputDeviceNames.HpVideo)).GetLastValues());
    }

    /// <summary>Stands in for the application's Mercury RT start handler.</summary>
    public class MercuryRtStartHandler(Devices devices) : IRequestHandler<MercuryRtStartMeasuring>
    {
        public Task Handle(MercuryRtStartMeasuring request, CancellationToken ct)
        {
            // Turns value notifications on, which the Mercury RT test needs before any value comes
            // out.
            devices.Container.GetInstance<IMercuryRtOutputDevice>().EnableValueNotifications();
            return Task.CompletedTask;
        }
    }

    /// <summary>The far end of a socat pseudo-terminal pair; the device opens <see cref="PortName"/>.</summary>
    sealed class Pty : IDisposable
    {
        /// <summary>
        /// A new temporary folder for each Pty keeps the link paths apart between instances.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory("pty").FullName;
        readonly Process _socat;
        public readonly SerialPort Peer;
        public string PortName => Path.Combine(_dir, "device");

        public Pty(string newLine = "\r\n")
        {
            var peerSide = Path.Combine(_dir, "peer");
            // socat creates two raw pseudo-terminals without echo and links them at the device and
            // peer paths.
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={PortName} pty,raw,echo=0,link={peerSide}");
            // socat creates the links in its own process, so the peer is opened only once both
            // links exist.
            Devices.WaitUntil(() => File.Exists(PortName) && File.Exists(peerSide));
            // NewLine is the terminator that ReadLine looks for, both in Answer and in the tests;
            // reads give up after 5 s.
            Peer = new SerialPort(peerSide, 115200) { NewLine = newLine, ReadTimeout = 5000 };
            Peer.Open();
        }

        /// <summary>Answers each line the device sends with the reply the function gives (none for null).</summary>
        public void Answer(Func<string, string> reply) => new Thread(() =>
        {
            try
            {
                while (true)
                {
                    // Each reply is written exactly as given, so a reply must carry its own
                    // terminator.
                    var answer = reply(Peer.ReadLine());
                    if (answer != null)
                        Peer.Write(answer);
                }
            }
            catch (Exception) { } // port closed
        }) { IsBackground = true }.Start();

        public void Dispose()
        {
            // Closing the peer first ends the Answer thread's ReadLine with an exception; then
            // socat is stopped and the folder with the links removed.
            Peer.Close();
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_dir, true);
        }
    }
}
