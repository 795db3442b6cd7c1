/*
 * Holds the port number for the connection, serialized under its property name and defaulting to
 * 1595.
 */
using System.Runtime.Serialization;

namespace SyncApp.Domain.Configurations.Synchron;

[DataContract( Name = nameof( SynchronPrivenexConnectionConfiguration ) )]
public class SynchronPrivenexConnectionConfiguration {
    [DataMember( Name = nameof( PortNumber ) )]
    public int PortNumber { get; set; } = 1595;
}
