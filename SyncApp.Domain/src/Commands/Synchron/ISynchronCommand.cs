namespace SyncApp.Domain.Commands.Synchron;

/// <summary>
/// A command that a Synchron unit accepts.
/// </summary>
public interface ISynchronCommand : IDeviceCommand {
}
