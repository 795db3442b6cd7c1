/*
 * Maps a detected device type to the matching device class and hands it the open serial connection
 * it will use and listen on; any type outside the three handled ones throws
 * ArgumentOutOfRangeException.
 */
using System;
using SyncApp.Domain.Services.Connections;

namespace SyncApp.Domain.Devices
{
    public static class DeviceFactory
    {
        public static IDevice Create(DeviceType deviceType, SerialPortConnection serialPortConnection)
        {
            return deviceType switch
            {
                DeviceType.Synchron => new SynchronDevice(serialPortConnection),
                DeviceType.WirelessSyncMaster => new WirelessSyncMasterDevice(serialPortConnection),
                DeviceType.WirelessSyncSlave => new WirelessSyncSlaveDevice(serialPortConnection),
                _ => throw new ArgumentOutOfRangeException(nameof(deviceType), $"Unsupported device type: {deviceType}")
            };
        }
    }
}
