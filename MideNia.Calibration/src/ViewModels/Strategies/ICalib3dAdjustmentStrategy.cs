/*
 * Strategy used by a 3D adjustment step to get the adjusted calibrations, which may be null, the
 * selected camera info, whose entries may be null, and the initial settings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;

namespace MideNia.Calibration.ViewModels.Strategies;

public interface ICalib3dAdjustmentStrategy
{
    Task<IReadOnlyList<IComputedCalibration>?> GetAdjustedCalibrations();
    Task<IReadOnlyList<ICameraInfo?>> GetSelectedCameraInfo();
    
    Task<CalibrationSettingsDto> GetInitialCalibrationSettings();
}
