using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using MediatR;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Static helpers that fill overlay view models and build the summary strings for the calibration
/// step.
/// </summary>
public static class CalibrationUtils
{
    /// <summary>
    /// Fills the calibration grid view models with the positions for the calibration grids detected (or not) in the captured image
    /// </summary>
    /// <param name="detectedGrids">The detected grids</param>
    /// <param name="gridViewModels">The calibration grid view models</param>
    /// <remarks>
    /// Grids that were not detected (i.e. <see langword="null"/> entries) get no view model
    /// </remarks>
    public static void DisplayDetectedCalibrationGrids(IReadOnlyList<DetectedGridDto?> detectedGrids,
        IList<ICalibrationGridViewModel>                                                gridViewModels)
    {
        // For each detected grid create and add a ICalibrationGridViewModel instance
        for (int i = 0; i < detectedGrids.Count; i++)
        {
            DetectedGridDto? detectedGrid = detectedGrids[i];

            if (detectedGrid != null)
            {
                // The grid keeps its index in the detected list, not its position in
                // gridViewModels, so a null entry leaves a gap in the numbering.
                var calibrationGrid = new CalibrationGridViewModel(detectedGrid, i);
                gridViewModels.Add(calibrationGrid);
            }
        }
    }

    /// <summary>
    /// Fills the coordinate systems view models with the positions for the coordinate systems detected (or not) in the captured image
    /// </summary>
    /// <param name="coordinateSystems">The detected coordinate systems</param>
    /// <param name="coordSystemViewModels">The coordinate systems view models</param>
    /// <param name="originsDistance">The distance (in real-world units) between origins of different coordinate systems</param>
    public static void DisplayDetectedCoordinateSystems(IReadOnlyList<CoordinateSystemPointsDto?> coordinateSystems,
        IList<ICoordinateSystemViewModel> coordSystemViewModels, double originsDistance)
    {
        // For each detected coordinate system create and add a corresponding ICoordinateSystemViewModel instance
        // NOTE: we offset the world origins along the X axis so as to avoid overlaps
        for (int i = 0; i < coordinateSystems.Count; i++)
        {
            CoordinateSystemPointsDto? detectedCoordSys = coordinateSystems[i];

            if (detectedCoordSys != null)
            {
                // A copy is made so the shifted origin never alters the detected DTO.
                var solveCoordSys = new CoordinateSystemViewModel(new CoordinateSystemPointsDto
                {
                    ImagePt0Px = detectedCoordSys.ImagePt0Px, ImagePtXPx = detectedCoordSys.ImagePtXPx,
                    ImagePtYPx = detectedCoordSys.ImagePtYPx,
                    WorldOrigin = new Point2D(detectedCoordSys.WorldOrigin.X + i * originsDistance,
                        detectedCoordSys.WorldOrigin.Y),
                    Orientation = detectedCoordSys.Orientation
                }, i);
                coordSystemViewModels.Add(solveCoordSys);
            }
        }
    }

    /// <summary>
    /// Builds a string containing information about the working distances for the specified computed calibrations
    /// </summary>
    /// <param name="calibrations">The computed calibrations</param>
    /// <param name="lengthUnitName">The name of the length unit</param>
    /// <returns>The working distances string</returns>
    public static string GetWorkingDistancesInfo(IReadOnlyList<IComputedCalibration> calibrations, string lengthUnitName)
    {
        // One decimal place per distance, joined by "; "; an empty list gives an empty string.
        IEnumerable<string> workingDistancesStr = calibrations.Select(item => item.WorkingDistance.ToString("F1") + lengthUnitName);

        return string.Join("; ", workingDistancesStr);
    }

    /// <summary>
    /// Builds a string containing information about the average pixel sizes for the specified computed 2D calibrations
    /// </summary>
    /// <param name="computedCalibrations">Computed 2D calibrations</param>
    /// <param name="lengthUnitName">The name of the length unit</param>
    /// <returns>The pixel size string</returns>
    public static string GetAveragePixelSizeInfo(IReadOnlyList<IComputedCalibration2D> computedCalibrations, string lengthUnitName)
    {
        // An empty list returns early, so the string never starts with a separator.
        if (computedCalibrations.Count == 0)
        {
            return string.Empty;
        }

        var sb = new StringBuilder();

        for (int i = 0; i < computedCalibrations.Count; i++)
        {
            var pixSize = computedCalibrations[i].GetAveragePixelSize();

            // The separator goes before every entry but the first, e.g. "0.012mm; 0.013mm".
            if (i > 0)
            {
                sb.Append("; ");
            }

            sb.Append(pixSize.ToString("F3"));
            sb.Append(lengthUnitName);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Builds a string containing information about the pixel sizes for the specified 3D stereo computed calibrations
    /// </summary>
    /// <param name="computedCalibrations">Computed 3D stereo calibrations</param>
    /// <param name="accessor">The stereo camera accessor associated with the computed calibrations</param>
    /// <param name="lengthUnitName">The name of the length unit</param>
    /// <returns>The pixel size string</returns>
    public static string GetPixelSizeInfo(IReadOnlyList<IComputedCalibration3D> computedCalibrations, IStereoCameraAccessor accessor, string lengthUnitName)
    {
        if (computedCalibrations.Count == 0)
        {
            return string.Empty;
        }

        var sb = new StringBuilder();

        for (int i = 0; i < computedCalibrations.Count; i++)
        {
            (Rectangle2I aoi1, Rectangle2I aoi2) = GetImageSizes(accessor, i);
            var pixSize = computedCalibrations[i].GetPixelSize(aoi1, aoi2);

            if (i > 0)
            {
                sb.Append("; ");
            }

            sb.Append(pixSize.ToString("F3"));
            sb.Append(lengthUnitName);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Retrieves the image sizes from the specified <paramref name="accessor"/> for a specific <paramref name="pairIndex"/>
    /// </summary>
    /// <param name="accessor">The stereo camera accessor</param>
    /// <param name="pairIndex">The pair index</param>
    /// <returns>Both image sizes associated with the specified camera pair index</returns>
    public static (Rectangle2I aoi1, Rectangle2I aoi2) GetImageSizes(IStereoCameraAccessor accessor, int pairIndex)
    {
        // Both lists are fetched again on every call, so GetPixelSizeInfo asks the accessor for
        // them once per calibration.
        List<Rectangle2I> rectangles1 = accessor.GetImageAoIs(true);
        List<Rectangle2I> rectangles2 = accessor.GetImageAoIs(false);
        // pairIndex must be a valid index into both lists.
        return (rectangles1[pairIndex], rectangles2[pairIndex]);
    }

    /// <summary>
    /// Lazy: each request is sent only when the sequence is enumerated, and enumerating it twice
    /// sends every request again. cameraIds must be at least as long as cameraModelDtos and line up
    /// with it by index.
    /// </summary>
    public static IEnumerable<Task<IComputedCameraModel>> LoadCameraModelsAsync(
        IReadOnlyList<CameraModelDto> cameraModelDtos, IReadOnlyList<string> cameraIds, IMediator mediator)
    {
        for (int i = 0; i < cameraModelDtos.Count; i++)
        {
            CameraModelDto modelDto = cameraModelDtos[i];

            var cameraModelId = modelDto.Id;
            string cameraId   = cameraIds[i];

            yield return mediator.Send(new GetCameraModelFromRepository(cameraModelId, cameraId, modelDto.Source));
        }
    }

    /// <summary>
    /// Checks whether or not the specified camera point, which has been captured by the indended camera as specified by <paramref name="intendedCameraIndex"/>, is a valid
    /// point (i.e. the camera index of the camera point is the same as the intented camera index and the image pixel coordinates (relative to the upper left corner of the camera image)
    /// are inside the image boundaries).
    /// </summary>
    /// <remarks>
    /// The center of the pixel with image pixel coordinates (0, 0) is located at the upper left corner of the camera image
    /// </remarks>
    /// <param name="cameraPoint">The camera point to check</param>
    /// <param name="intendedCameraIndex">The index of the camera by which the camera point is intended to have been captured</param>
    /// <param name="cameraImageSizes">A list containing the images sizes of each camera as specified by its index</param>
    /// <returns><see langword="true"/> if the camera index of the camera point is the same as the intented camera index and the image pixel coordinates (relative to the upper left corner of the camera image)
    /// are inside the image boundaries; <see langword="false"/> otherwise.
    /// </returns>
    public static bool IsCameraPointValid(CameraPointPx? cameraPoint, int intendedCameraIndex, IReadOnlyList<Size2I> cameraImageSizes)
    {
        if (cameraPoint is null)
        {
            return false;
        }

        // A nullable struct, so the value is read only after the null check.
        var (cameraIndex, imagePx) = (cameraPoint.Value.CameraIndex, cameraPoint.Value.PointPx);

        // The index comparison runs first, so the sizes list is indexed only for a point from the
        // intended camera; that index must still lie within cameraImageSizes. The 0.5 margin
        // covers the half pixel beyond the outermost pixel centers.
        return cameraIndex == intendedCameraIndex && cameraImageSizes[cameraIndex].Contains(imagePx, 0.5);
    }

    /// <summary>
    /// The image points of a detected grid's coordinate system, as the overlays take them; null stays null.
    /// </summary>
    public static CoordinateGridPointsDto? ToGridPoints(this CoordinateSystemPointsDto? cs) => cs == null ? null
        : new CoordinateGridPointsDto { ImagePt0Px = cs.ImagePt0Px, ImagePtXPx = cs.ImagePtXPx, ImagePtYPx = cs.ImagePtYPx, Orientation = cs.Orientation };
}
