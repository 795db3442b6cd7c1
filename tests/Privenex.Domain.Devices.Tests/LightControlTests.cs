/*
 * Checks the light-control manager resolved from the Devices container, once with a fake device
 * factory and once with the factory the registry provides. The first test walks a two-device list
 * through detection, connection, switching and removal. The second shows that a port that can't be
 * opened surfaces as a LocalizableException and leaves the device unconnected.
 */
using System;
using System.Threading.Tasks;
using Privenex.Domain.Devices.LightControl;
using Privenex.Infrastructure;
using Xunit;

namespace Privenex.Domain.Devices.Tests
{
    public class LightControlTests
    {
        [Fact]
        public async Task Manager_DetectsConnectsAndSwitchesTheFakeLights()
        {
            var devices = new Devices();
            // The fake factory lets ConnectAsync succeed without hardware.
            devices.Container.Configure(c => c.For<ILightControlDeviceFactory>().Use<FakeLightControlDeviceFactory>());
            using var manager = devices.Container.GetInstance<ILightControlDeviceManager>();

            // Detection on an unknown port gives null within the limit of 100 instead of throwing.
            Assert.Null(await manager.TryDetectDeviceAsync("no-such-port", 100));
            manager.AddDevice();
            manager.AddDevice();
            // Only device 1 is connected; device 0 stays in the list unconnected, which the checks
            // below rely on.
            await manager.ConnectAsync(1, new LightControlConfiguration { PortName = "ttyL", TriggerMode = LightControlTriggerMode.Falling });
            Assert.Equal((false, true), (manager.IsConnected(0), manager.IsConnected(1)));
            Assert.Equal(("ttyL", LightControlTriggerMode.Falling), (manager.GetDeviceInfo(1).PortName, manager.GetDeviceInfo(1).TriggerMode));

            // Device 0 is not connected and still reads off, while the state of all reads on.
            manager.SetStateToAll(true);
            Assert.Equal((false, true, true), (await manager.GetStateAsync(0), await manager.GetStateAsync(1), await manager.GetStateOfAllAsync()));
            // SetState returns false when the light already has the requested state.
            Assert.False(manager.Get(1).SetState(true)); // already on
            // Switching an unconnected device throws InvalidOperationException; an index past the
            // list throws IndexOutOfRangeException.
            Assert.Throws<InvalidOperationException>(() => manager.SetState(0, true));
            Assert.Throws<IndexOutOfRangeException>(() => manager.SetState(2, true));

            // Removing the only connected device leaves one device, and none connected.
            manager.RemoveDevice(1);
            Assert.Equal(1, manager.Count);
            Assert.False(manager.IsAnyConnected());
        }

        [Fact]
        public async Task Manager_WithTheQuidoFactory_ReportsAPortThatDoesNotOpen()
        {
            using var manager = new Devices().Container.GetInstance<ILightControlDeviceManager>();
            // One device is prepared at index 0.
            manager.PrepareDevices(1);
            // No serial port named ttyL opens here, so the connection fails with this exact
            // message.
            var error = await Assert.ThrowsAsync<LocalizableException>(() => manager.ConnectAsync(0, new LightControlConfiguration { PortName = "ttyL" }));
            Assert.Equal("Opening the port failed.", error.Message);
            Assert.False(manager.IsConnected(0));
        }
    }
}
