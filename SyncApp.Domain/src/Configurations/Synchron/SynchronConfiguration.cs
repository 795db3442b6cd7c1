/*
 * Groups the connection and control-panel settings for data-contract serialization. Both parts
 * start as new default instances, and each member is written under its property name.
 */
using System.Runtime.Serialization;

namespace SyncApp.Domain.Configurations.Synchron;

[DataContract( Name = nameof( SynchronConfiguration ) )]
public class SynchronConfiguration {
    [DataMember( Name = nameof( SynchronPrivenexConnectionConfiguration ) )]
    public SynchronPrivenexConnectionConfiguration SynchronPrivenexConnectionConfiguration { get; set; } = new ();

    [DataMember( Name = nameof( SynchronControlPanelConfiguration ) )]
    public SynchronControlPanelConfiguration SynchronControlPanelConfiguration { get; set; } = new ();
}
