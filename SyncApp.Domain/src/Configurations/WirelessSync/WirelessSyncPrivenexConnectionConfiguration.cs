/*
 * Holds the host name and port for the Privenex link as a data contract; a newly constructed
 * instance starts at localhost, port 1595.
 */
using System.Runtime.Serialization;

namespace SyncApp.Domain.Configurations.WirelessSync
{
    [DataContract(Name = "WirelessSyncPrivenexConnectionConfiguration")]
    public class WirelessSyncPrivenexConnectionConfiguration
    {
        [DataMember(Name = "HostName")]
        public string HostName { get; set; } = "localhost";

        [DataMember(Name = "PortNumber")]
        public int PortNumber { get; set; } = 1595;
    }
}
