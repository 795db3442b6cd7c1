namespace SyncApp.Domain.Commands.WirelessSync;

/// <summary>
/// A command that a Wireless Sync master accepts.
/// </summary>
public interface IWirelessSyncMasterCommand : IDeviceCommand {
}

/// <summary>
/// A command that a Wireless Sync slave accepts.
/// </summary>
public interface IWirelessSyncSlaveCommand : IDeviceCommand {
}

/// <summary>
/// A query that both Wireless Sync units answer.
/// </summary>
public interface IWirelessSyncQuery<TResponse> : IDeviceQuery<TResponse> {
}

/// <summary>
/// A query that only the Wireless Sync master answers.
/// </summary>
public interface IWirelessSyncMasterQuery<TResponse> : IWirelessSyncQuery<TResponse> {
}
