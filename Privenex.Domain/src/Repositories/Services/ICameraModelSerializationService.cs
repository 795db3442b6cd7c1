/*
 * Reads a CameraModelEntity from a file path and writes one to a file path.
 */
using Privenex.Domain.Calibrations;

using GalriNor.Calibration.Intrinsics;

namespace Privenex.Domain.Repositories.Services;

public interface ICameraModelSerializationService
{
    CameraModelEntity FromFile(string filePath);

    void ToFile(CameraModelEntity model, string filePath);
}
