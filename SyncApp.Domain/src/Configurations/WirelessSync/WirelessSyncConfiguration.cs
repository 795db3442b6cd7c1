/*
 * Groups the wireless sync connection and control-panel settings for data-contract serialization.
 * Both start as new default instances, and each is written under its property name.
 */
using System.Runtime.Serialization;

namespace SyncApp.Domain.Configurations.WirelessSync;

[DataContract( Name = nameof( WirelessSyncConfiguration ) )]
public class WirelessSyncConfiguration {
    [DataMember( Name = nameof( WirelessSyncPrivenexConnectionConfiguration ) )]
    public WirelessSyncPrivenexConnectionConfiguration WirelessSyncPrivenexConnectionConfiguration { get; set; } = new ();

    [DataMember( Name = nameof( WirelessSyncControlPanelConfiguration ) )]
    public WirelessSyncControlPanelConfiguration WirelessSyncControlPanelConfiguration { get; set; } = new ();
}
