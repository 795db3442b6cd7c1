using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;

namespace Privenex.Application.Calibration.Services;

/// <summary>
/// Implementation of the interface that identifies the camera that
/// successfully detected a grid and has a calibration model.
/// </summary>
public class SuccessfulCoordinateSystemDetectionFinder :
    ISuccessfulCoordinateSystemDetectionFinder
{
    #region IMPLEMENTATION: SuccessfulCoordinateSystemDetectionFinder

    #region DEPENDENCY ON SERVICES: CalibrationServices

    private readonly IGridDetectionService _gridDetectionService;

    /// <summary>
    /// Initializes a new instance of the <see cref="SuccessfulCoordinateSystemDetectionFinder"/> class.
    /// </summary>
    /// <param name="gridDetectionService">The service that detects the grid in a camera image.</param>
    public SuccessfulCoordinateSystemDetectionFinder(
        IGridDetectionService gridDetectionService)
    {
        _gridDetectionService = gridDetectionService;
    }
    #endregion


    /// <summary>
    /// Finds the first valid camera.
    /// </summary>
    /// <param name="cameraImagesWithModels">The camera images including their camera models.</param>
    /// <param name="gridInfoDto">The grid calibration target information.</param>
    /// <returns>Null if no successful detection, else detected grid points.
    /// </returns>
    public async Task<SuccessfulCoordinateSystemDetectionCameraDto> FindFirstValidCameraAsync(
        IReadOnlyList<CameraImagesWithModelDto> cameraImagesWithModels,
        CalibrationGridInfoDto gridInfoDto)
    {
        // Cameras are tried in list order and the first one whose every image shows the grid wins,
        // so the returned index refers to this input list; an empty list yields null.
        for (var cameraIndex = 0; cameraIndex < cameraImagesWithModels.Count; cameraIndex++)
        {
            var imagesWithModel = cameraImagesWithModels[cameraIndex];
            var coordInfos =
                await TryDetectGridCoordinateSystemsAsync(imagesWithModel.Images, gridInfoDto,
                    imagesWithModel.CameraModel);

            // A camera with even one failed image is skipped entirely rather than returned with
            // partial coordinate systems.
            if (coordInfos != null)
                return new SuccessfulCoordinateSystemDetectionCameraDto(cameraIndex, coordInfos);
        }

        return null;
    }

    /// <summary>
    /// Finds the first valid stereo camera pair.
    /// </summary>
    /// <param name="cameraPairImagesWithModels">The camera pair images including their camera models.</param>
    /// <param name="gridInfoDto">The grid calibration target information.</param>
    /// <returns>Null if no successful detection, else detected grid points.
    /// </returns>
    public async Task<SuccessfulCoordinateSystemDetectionCameraPairDto> FindFirstValidCameraPairAsync(
        IReadOnlyList<StereoCameraPairImagesWithModelsDto> cameraPairImagesWithModels,
        CalibrationGridInfoDto gridInfoDto)
    {
        for (var cameraPairIndex = 0; cameraPairIndex < cameraPairImagesWithModels.Count; cameraPairIndex++)
        {
            var stereoImagesWithModel = cameraPairImagesWithModels[cameraPairIndex];
            var firstCoordInfos =
                await TryDetectGridCoordinateSystemsAsync(stereoImagesWithModel.FirstImages, gridInfoDto,
                    stereoImagesWithModel.FirstCameraModel);

            // The second camera is only tried once the first succeeds, so a pair failing on its
            // first camera costs no detection work on its second.
            if (firstCoordInfos != null)
            {
                var secondCoordInfos =
                    await TryDetectGridCoordinateSystemsAsync(stereoImagesWithModel.SecondImages, gridInfoDto,
                        stereoImagesWithModel.SecondCameraModel);

                // Both cameras must detect the grid in all of their images; a pair with only one
                // succeeding side is passed over and the next pair is tried.
                if (secondCoordInfos != null)
                    return new SuccessfulCoordinateSystemDetectionCameraPairDto(cameraPairIndex, firstCoordInfos,
                        secondCoordInfos);
            }
        }

        return null;
    }

    #endregion

    #region PRIVATE METHODS: Grids

    private async Task<IReadOnlyList<CoordinateSystemPointsDto>>
        TryDetectGridCoordinateSystemsAsync(
            IReadOnlyList<GalriNor.Types.Grid.CameraImageB> images,
            CalibrationGridInfoDto gridInfoDto,
            IComputedCameraModel cameraModel)
    {
        // All images of one camera are detected concurrently and the results keep the input order,
        // so the returned list lines up index for index with the images.
        var results =
            await Task.WhenAll(from img in images
                select _gridDetectionService.TryDetectAsync(img.Image, gridInfoDto, cameraModel, CancellationToken.None));

        // Both a missing detection result and a result without a coordinate system count as
        // failure, and one failure rejects the whole camera.
        if (results.Any(r => r.Item1?.CoordInfo == null))
            return null;

        return results.Select(r => r.Item1.CoordInfo).ToList();
    }

    #endregion
}
