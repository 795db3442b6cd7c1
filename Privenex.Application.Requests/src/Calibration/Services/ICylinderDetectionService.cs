/*
 * Declares the steps for fitting a cylinder to stereo data and calibrating from it. The signatures
 * chain together: the 2D key points found in a camera image, a cluster of 3D world points given as
 * indices, a triangulation of those indices over the image points, then a cylinder fit and the
 * calibrations built from that cylinder.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.PolygonArea;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface ICylinderDetectionService
    {
        Point2D[] DetectKeyPoints(ImageB cameraImage, int minPointSpacing);
        List<int> GetLargestCluster(IReadOnlyList<Point3D> allWorldPoints, double minWorldClusterGap);
        PlaneIndexedTriangle[] TriangulateCluster(IReadOnlyList<int> indices, IReadOnlyList<Point2D> imagePointsPx);
        /// <summary>
        /// The diameter is nullable, so the fit may be called without one. An error value is handed
        /// back through the out parameter alongside the returned cylinder.
        /// </summary>
        ParametricCylinderDto DetectCylinder(IReadOnlyList<Point3D> inlierWorldPoints, double? diameter, out CylinderDetectionError error);
        /// <summary>
        /// Takes a list of stereo calibrations and the 3D display mapper, and returns a new array
        /// of calibrations.
        /// </summary>
        IComputedCalibration3D[] GetCalibration(ParametricCylinderDto cylinder, IReadOnlyList<IComputedCalibration3D> calibrations, Common.Services.IDisplayCoordinatesMapperWithOptions3D mapper);
    }
}
