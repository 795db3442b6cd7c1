/*
 * Read-only holder for one detected calibration grid: its image points tagged with a camera index,
 * their grid positions, and optional origin and axis points. Values are either passed in directly
 * or built from a DetectedGridDto, where missing coordinate info leaves the three points null.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using System.Collections.Generic;
using System.Linq;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps;

public class CalibrationGridViewModel : ICalibrationGridViewModel
{
    public CalibrationGridViewModel(IReadOnlyList<CameraPointPx> imagePointsPx, IReadOnlyList<Point2I> gridPositions,
        CameraPointPx? imagePt0, CameraPointPx? imagePtX, CameraPointPx? imagePtY)
    {
        ImagePointsPx = imagePointsPx;
        GridPositions = gridPositions;
        ImagePt0 = imagePt0;
        ImagePtX = imagePtX;
        ImagePtY = imagePtY;
    }

    public CalibrationGridViewModel(DetectedGridDto detectedGrid, int cameraIndex = 0)
    {
        // Keeps absent points null instead of creating a point at a default position.
        CameraPointPx? GetCameraPointPx(Point2D? pt, int c) => (pt == null) ? null : new CameraPointPx(c, pt.Value);
        // Every grid point gets the same camera index passed by the caller, 0 by default.
        ImagePointsPx = detectedGrid.GridPoints.Select(p => new CameraPointPx(cameraIndex, p)).ToList();
        GridPositions = detectedGrid.GridPositions;
        ImagePt0 = GetCameraPointPx(detectedGrid.CoordInfo?.ImagePt0Px, cameraIndex);
        ImagePtX = GetCameraPointPx(detectedGrid.CoordInfo?.ImagePtXPx, cameraIndex);
        ImagePtY = GetCameraPointPx(detectedGrid.CoordInfo?.ImagePtYPx, cameraIndex);
    }

    public IReadOnlyList<CameraPointPx> ImagePointsPx { get; }
    public IReadOnlyList<Point2I> GridPositions { get; }
    public CameraPointPx? ImagePt0 { get; }
    public CameraPointPx? ImagePtX { get; }
    public CameraPointPx? ImagePtY { get; }
}
