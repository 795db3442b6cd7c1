/*
 * Kinds of device, each with a readable Display name; values run implicitly from 0 to 2.
 */
using System.ComponentModel.DataAnnotations;

namespace SyncApp.Domain.Devices
{
    public enum DeviceType
    {
        [Display(Name = "Synchron")]
        Synchron,

        [Display(Name = "Wireless Sync Master")]
        WirelessSyncMaster,

        [Display(Name = "Wireless Sync Slave")]
        WirelessSyncSlave,
    }
}
