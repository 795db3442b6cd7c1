/*
 * Identifies which kind of device sits on an open serial connection by asking it for its identity
 * string and matching the exact reply.
 */
using System;
using System.Threading.Tasks;
using SyncApp.Domain.Devices;
using SyncApp.Domain.Services.Connections;

namespace SyncApp.Domain.Extensions
{
    public static class DeviceConnectionExtension
    {
        public static async Task<DeviceType> IdentifyDeviceAsync(this SerialPortConnection connection)
        {
            ArgumentNullException.ThrowIfNull(connection);
            
            // The query needs an open port, so a closed one fails at once instead of waiting for a
            // reply.
            if (!connection.IsOpen)
            {
                throw new InvalidOperationException("Connection must be open before identifying the device.");
            }

            string response;

            try
            {
                // Sends "DEV" and waits for a reply that starts with "DORRIRO".
                response = await connection.QueryAsync("DEV", "DORRIRO").ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any transport failure is rewrapped, so callers see one exception type with the
                // cause kept inside.
                throw new InvalidOperationException("Failed to query device info.", ex);
            }

            // Only these three exact replies are accepted; anything else, even a trailing space,
            // throws.
            return response switch
            {
                "DORRIRO SYNC BOX NG" => DeviceType.Synchron,
                "DORRIRO RF PULSE SYNC MASTER" => DeviceType.WirelessSyncMaster,
                "DORRIRO RF PULSE SYNC SLAVE" => DeviceType.WirelessSyncSlave,
                _ => throw new InvalidOperationException($"Unrecognized device response: \"{response}\".")
            };
        }
    }
}
