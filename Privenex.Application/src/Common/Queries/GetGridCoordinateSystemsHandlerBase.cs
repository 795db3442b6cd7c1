using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Domain.Calibrations;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration;

namespace Privenex.Application.Common.Queries;

/// <summary>
/// Shared helpers that turn calibrations into per-camera image points of their grid coordinate
/// systems.
/// </summary>
public abstract class GetGridCoordinateSystemsHandlerBase
{
    /// <summary>
    /// Extracts 2D grid coordinate systems from a 2D calibration for a given plane distance.
    /// </summary>
    /// <param name="calibration">The 2D calibration object containing camera calibration data.</param>
    /// <param name="planeDistance">The distance from the camera planes to create the calibration.</param>
    /// <param name="cameraRoIs">
    /// Optional list of rectangles defining camera regions of interest (ROIs).
    /// If null, the entire camera view is used.
    /// </param>
    /// <returns>A list of <see cref="CoordinateGridPointsDto"/> representing the grid coordinate systems for each camera; entry can be null when no coordinate system was detected.</returns>
    /// <remarks>
    /// This method builds a joined calibration at a given distance but with the keeped relative pose
    /// for all cameras, and then retrieves their coordinate systems as pixel-coordinate mapped corresponding points.
    /// The regions are extracted using the provided ROIs and can include all types of
    /// coordinate systems (main, secondary, minor).
    /// </remarks>
    protected static List<CoordinateGridPointsDto?> ExtractCsFromCalibration2D(ICalibration2D calibration, 
        decimal planeDistance, IReadOnlyList<Rectangle2I>? cameraRoIs)
    {
        if (calibration == null)
        {
            throw new ArgumentNullException(nameof(calibration));
        }

        var joinedCalibration = calibration.CreateJoinedMapper(CoordinateSystemOffset.TowardsCamera((double)planeDistance), cameraRoIs);
        var extractedCs = new List<CoordinateGridPointsDto?>();
        foreach (var cameraCalibration in joinedCalibration.Mappers)
        {
            var info = DetectedGridPositionInfo.CreateFrom(cameraCalibration);
            // Without an origin or X end point no axis can be drawn, so the camera gets a null
            // entry; the Y point is optional.
            if (info.ImagePoint0Px == null)
            {
                // A null is added instead of skipping, so list positions keep matching the ROI
                // calibrations.
                extractedCs.Add(null);
                continue;
            }
            if (info.ImagePointXPx == null)
            {
                extractedCs.Add(null);
                continue;
            }
            var csInfo = new CoordinateGridPointsDto
            {
                ImagePt0Px = info.ImagePoint0Px.Value,
                ImagePtXPx = info.ImagePointXPx.Value,
                ImagePtYPx = info.ImagePointYPx
            };
            extractedCs.Add(csInfo);
        }
     
        return extractedCs;
    }

    /// <summary>
    /// Returns two entries per stereo pair, first camera then second, so the list has twice the
    /// pair count; the cast below requires the calibration to be a Calibration3D.
    /// </summary>
    protected static List<CoordinateGridPointsDto?> ExtractCsFromCalibration3D(ICalibration3D calibration, 
        IReadOnlyList<Rectangle2I>? firstCameraRoIs, IReadOnlyList<Rectangle2I>? secondCameraRoIs)
    {
        if (calibration == null)
        {
            throw new ArgumentNullException(nameof(calibration));
        }

        var joinedCalibration = calibration.CreateJoinedMapper(CoordinateSystemOffset.Zero, firstCameraRoIs, secondCameraRoIs);
        var extractedCs = new List<CoordinateGridPointsDto?>();
        for (int pairIndex = 0; pairIndex < joinedCalibration.PairCount; pairIndex++)
        {
            var stereoCalibration = ((Calibration3D)calibration).StereoCalibrations.ElementAt(pairIndex);
            
            // Two nulls keep the first/second layout of each pair intact for later pairs.
            if (stereoCalibration.CoordinateSystem == null)
            {
                // just add two nulls
                extractedCs.Add(null);
                extractedCs.Add(null);
                continue;
            }
            var stereoMapper = joinedCalibration.Mappers[pairIndex];
            var stereoMapper2 = new StandardCalibration3D(stereoCalibration);
            
            // With ROI lists given they need at least one entry per stereo pair; otherwise the
            // full image of that camera is used.
            var firstRoi = firstCameraRoIs != null 
                ? firstCameraRoIs[pairIndex]
                : new Rectangle2I(stereoCalibration.FullImageSize0Px)
                ;
            var secondRoi = secondCameraRoIs != null 
                ? secondCameraRoIs[pairIndex]
                : new Rectangle2I(stereoCalibration.FullImageSize1Px)
                ;

            // The world axes come from the stored stereo calibration, but are projected through
            // the joined calibration's mapper so they fit the ROI images.
            var coordinateSystem = stereoMapper2
                .GetCoordinateSystem(firstRoi, secondRoi, stereoCalibration.AvgPixelSize);

            var pt0 = coordinateSystem.Pt0;
            var ptX = coordinateSystem.EndPtX;
            var ptY = coordinateSystem.EndPtXy;

            var leftInfo = MapWorldPtsToImageCoordinateSystemInfo(stereoMapper, 
                pt0, ptX, ptY, true, pairIndex);
            extractedCs.Add(leftInfo);

            var rightInfo = MapWorldPtsToImageCoordinateSystemInfo(stereoMapper,
                pt0, ptX, ptY, false, pairIndex);
            extractedCs.Add(rightInfo);
        }
     
        return extractedCs;
    }

    /// <summary>
    /// Returns null unless both the origin and the X end project into the image; a Y end that fails
    /// to project only leaves the Y point empty.
    /// </summary>
    private static CoordinateGridPointsDto? MapWorldPtsToImageCoordinateSystemInfo(IStereoPointMapperExt stereoMapper,
        Point3D worldPt0, Point3D worldPtX, Point3D worldPtY, bool leftNotRight, int expectedPairIndex)
    {
        var pt0 = MapWorldPtToImagePt(stereoMapper, worldPt0, leftNotRight, expectedPairIndex);
        var ptX = MapWorldPtToImagePt(stereoMapper, worldPtX, leftNotRight, expectedPairIndex);
        var ptY = MapWorldPtToImagePt(stereoMapper, worldPtY, leftNotRight, expectedPairIndex);
        if (pt0 != null && ptX != null)
        {
            var info = new CoordinateGridPointsDto
            {
                ImagePt0Px = pt0.Value.PointPx,
                ImagePtXPx = ptX.Value.PointPx,
                ImagePtYPx = ptY?.PointPx
            };
            return info;
        }

        return null;
    }
    
    private static CameraPointPx? MapWorldPtToImagePt(IStereoPointMapperExt stereoMapper, Point3D worldPt3D,
        bool leftNotRight, int expectedPairIndex)
    {
        var ptCamPx = stereoMapper.ProjectWorldPointToCamera(worldPt3D, leftNotRight);
        if (ptCamPx == null)
        {
            return null;
        }

        // Tagged with the pair index of the mapper used.
        return new CameraPointPx(expectedPairIndex, ptCamPx.Value, WorldMappingResult.Projected);
    }
}
