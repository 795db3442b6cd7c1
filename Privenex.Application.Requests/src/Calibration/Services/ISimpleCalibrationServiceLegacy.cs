/*
 * Extends ICalibrationService with two Calibrate overloads, one fed coordinate-system infos and
 * one fed perspective infos, both returning void.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface ISimpleCalibrationServiceLegacy : ICalibrationService
    {
        void Calibrate(IReadOnlyList<SimpleCoordSystemInfo> csInfos);
        void Calibrate(IReadOnlyList<SimplePerspectiveInfo> perspectiveInfos);
    }
}
