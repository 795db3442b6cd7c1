/*
 * Holds the wireless sync frequency in whole hertz, defaulting to 1, and a pulse count that starts
 * at zero.
 */
using System.Runtime.Serialization;

namespace SyncApp.Domain.Configurations.WirelessSync;

[DataContract( Name = nameof( WirelessSyncControlPanelConfiguration ) )]
public class WirelessSyncControlPanelConfiguration {
    [DataMember( Name = nameof( FrequencyHz ) )]
    public int FrequencyHz { get; set; } = 1;
    
    [DataMember( Name = nameof( PulseCount ) )]
    public int PulseCount { get; set; }
}
