namespace Privenex.Domain.Repositories;

public interface IOfflineMethod3dRepository : IOfflineMethodRepository
{
    IRecord3dRepository CreateRecord3dRepository(string methodName);

    bool HasLocalCalibration(string methodName);

    string GetLocalCalibrationFilePath(string methodName);
}
