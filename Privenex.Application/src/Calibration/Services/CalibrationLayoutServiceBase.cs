/*
 * Places each camera of a list on a freeform layout, shifting every camera by one fixed diagonal
 * step from the previous one, so derived calibration services can lay out independent cameras
 * without overlap.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Domain.Calibrations;
using GalriNor.Calibration.Common.CameraLayout;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Calibration.Services {
    public abstract class CalibrationLayoutServiceBase {

        protected static ICameraLayout CreateIndependentCameraLayout(IReadOnlyList<CameraInfo> camInfos, CalibrationGridInfoDto gridInfo) {
            FreeformCameraLayout layout = new FreeformCameraLayout(true);
            Point2D offset = new Point2D(0, 0);
            // The step is the grid's physical size times 100 on each axis, e.g. UnitDistance 10
            // and a 8x6 grid give (8000, 6000), so cameras land at (0,0), (8000,6000),
            // (16000,12000).
            Point2D displacement = new Point2D(gridInfo.UnitDistance*gridInfo.GridSize.Width*100.0, gridInfo.UnitDistance*gridInfo.GridSize.Height*100.0);
            foreach(CameraInfo camInfo in camInfos) {
                layout.AddCameraUnit(camInfo, offset);
                offset += displacement;
            }
            return layout;
        }

    }

}
