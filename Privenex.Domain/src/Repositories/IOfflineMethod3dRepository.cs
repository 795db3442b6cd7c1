/*
 * Offline method store for 3D that creates 3D record repositories and manages an optional local
 * calibration per method; saving takes the concrete Calibration3D, while loading returns
 * ICalibration3D.
 */
using Privenex.Domain.Calibrations;

namespace Privenex.Domain.Repositories;

public interface IOfflineMethod3dRepository : IOfflineMethodRepository
{
    IRecord3dRepository CreateRecord3dRepository(string methodName);

    bool HasLocalCalibration(string methodName);

    string GetLocalCalibrationFilePath(string methodName);

    void SaveLocalCalibration(string methodName, Calibration3D calibration);

    ICalibration3D LoadLocalCalibration(string methodName);

    void RemoveLocalCalibration(string methodName);
}
