/*
 * Reports the outcome of a mesh detection, either as a failure reason or as a valid set of points.
 * A failed result is built from the validity value alone and leaves every point list null. A valid
 * result always holds polygon points in both pixel and world coordinates, and optionally the inner
 * points too. Callers should check Validity before reading any list.
 */
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;

using System;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos
{
    /// <summary>
    /// Represents the result of a mesh detection operation.
    /// </summary>
    public class MeshDetectionResultsDto
    {
        /// <summary>
        /// Failure constructor: any validity value is stored as passed, even Valid, and all four
        /// point lists stay null.
        /// </summary>
        public MeshDetectionResultsDto(MeshDetectionValidity invalidityReason)
        {
            Validity = invalidityReason;
        }

        /// <summary>
        /// Polygon-only result: both inner point lists stay null, so readers must null-check them
        /// even when Validity is Valid.
        /// </summary>
        public MeshDetectionResultsDto(
            List<CameraPointPx> polygonPointsPx,
            List<Point3D> polygonPointsWorld)
        {
            Validity = MeshDetectionValidity.Valid;
            PolygonPointsPx = polygonPointsPx ?? throw new ArgumentNullException(nameof(polygonPointsPx));
            PolygonPointsWorld = polygonPointsWorld ?? throw new ArgumentNullException(nameof(polygonPointsWorld));
        }

        /// <summary>
        /// Full result with polygon and inner points; each list must be non-null, but the pixel and
        /// world lists are not compared in length.
        /// </summary>
        public MeshDetectionResultsDto(
            List<CameraPointPx> polygonPointsPx,
            List<Point3D> polygonPointsWorld,
            List<CameraPointPx> innerPointsPx,
            List<Point3D> innerPointsWorld)
        {
            Validity = MeshDetectionValidity.Valid;
            PolygonPointsPx = polygonPointsPx ?? throw new ArgumentNullException(nameof(polygonPointsPx));
            PolygonPointsWorld = polygonPointsWorld ?? throw new ArgumentNullException(nameof(polygonPointsWorld));
            InnerPointsPx = innerPointsPx ?? throw new ArgumentNullException(nameof(innerPointsPx));
            InnerPointsWorld = innerPointsWorld ?? throw new ArgumentNullException(nameof(innerPointsWorld));
        }

        /// <summary>
        /// States if the resulting values are valid.
        /// </summary>
        public MeshDetectionValidity Validity { get; }

        /// <inheritdoc cref="MeshDetectionMode.CalibrationMesh.Edge.Polygon"/>
        public List<CameraPointPx> PolygonPointsPx { get; }

        /// <inheritdoc cref="MeshDetectionMode.CalibrationMesh.Edge.Polygon"/>
        public List<Point3D> PolygonPointsWorld { get; }

        /// <inheritdoc cref="MeshDetectionMode.CalibrationMesh.Edge.Inner"/>
        public List<CameraPointPx> InnerPointsPx { get; }
        
        /// <inheritdoc cref="MeshDetectionMode.CalibrationMesh.Edge.Inner"/>
        public List<Point3D> InnerPointsWorld { get; }
    }
}
