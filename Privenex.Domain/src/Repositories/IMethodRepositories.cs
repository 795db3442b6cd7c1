namespace Privenex.Domain.Repositories;

/// <summary>
/// Realtime methods that use a 2D calibration.
/// </summary>
public interface IRealtimeMethod2dRepository : IRealtimeMethodRepository
{
}

/// <summary>
/// Realtime methods that use a 3D calibration.
/// </summary>
public interface IRealtimeMethod3dRepository : IRealtimeMethodRepository
{
}

/// <summary>
/// Offline methods (records) that use a 2D calibration.
/// </summary>
public interface IOfflineMethod2dRepository : IOfflineMethodRepository
{
}

/// <summary>
/// Records of one 2D offline method.
/// </summary>
public interface IRecord2dRepository : IRecordRepository
{
}

/// <summary>
/// Creates the record repository of one offline method in its data folder.
/// </summary>
public interface IRecordRepositoryFactory
{
    IRecord2dRepository CreateRecord2dRepository(string dataFolder, string methodName);

    IRecord3dRepository CreateRecord3dRepository(string dataFolder, string methodName);
}
