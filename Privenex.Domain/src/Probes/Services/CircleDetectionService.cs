/*
 * Snaps world-space points and lines onto circles found in camera images near where they project.
 * A world point is projected into one camera image, and the context's detector searches a square
 * window around that pixel. The nearest circle centre is then mapped back to world space. For a
 * line, both endpoints are snapped this way. The result can optionally be rescaled about its
 * midpoint to the original length and refined on the surface by SurfaceLinePlacer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Domain.Computation;
using GalriNor.Tracking.ShapeDetectors;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using Utils.Logger;

namespace Privenex.Domain.Probes.Services
{
    public static class CircleDetectionService
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CircleDetectionService));

        /// <summary>
        /// Returns null when the point projects into no image, when no circle is found in the
        /// window, or when the chosen centre cannot be mapped back to world space.
        /// </summary>
        public static Point3D? FindClosestWorldPoint(IDisplayCoordinatesMapper mapper,
            IReadOnlyList<CameraImageB> images, Point3D worldPoint, CircleDetectionContext context)
        {
            CameraPointPx? camPt = mapper.WorldToSingleImage(worldPoint);
            if (camPt == null)
            {
                return null;
            }

            (CameraPointPx, double)[] closestPoints = FindClosestCirclePoints(context, images, camPt.Value);
            if (closestPoints.Length == 0)
            {
                return null;
            }

            // Index 0 is the circle nearest the projected pixel, because FindClosestCirclePoints
            // sorts its results by pixel distance.
            camPt = closestPoints[0].Item1;
            return mapper.SingleImageToWorld(camPt.Value)?.Item1;
        }
        
        public static Line3D? FindClosestWorldLinePoints(IDisplayCoordinatesMapper mapper, IReadOnlyList<CameraImageB> images,
            Line3D worldLine, CircleDetectionContext context, bool maintainsL0)
        {
            CameraPointPx? pt0Px = mapper.WorldToSingleImage(worldLine.Pt0);
            CameraPointPx? pt1Px = mapper.WorldToSingleImage(worldLine.Pt1);
            if (pt0Px == null || pt1Px == null)
            {
                return null;
            }
            
            (CameraPointPx closestPt0Px, CameraPointPx closestPt1Px)? closestPts = FindClosestLinePx(context, images, pt0Px.Value, pt1Px.Value);
            if (closestPts == null)
            {
                return null;
            }
            
            CameraPointPx closestPt0 = closestPts.Value.closestPt0Px;
            CameraPointPx closestPt1 = closestPts.Value.closestPt1Px;
            
            Point3D? worldPt0 = null;
            Point3D? worldPt1 = null;
            // The two back-projections are independent, so they run concurrently. Each lambda
            // writes only its own variable, and Parallel.Invoke returns only after both have
            // finished.
            Parallel.Invoke(
                () => worldPt0 = mapper.SingleImageToWorld(closestPt0)?.Item1,
                () => worldPt1 = mapper.SingleImageToWorld(closestPt1)?.Item1);
            
            if (worldPt0 == null || worldPt1 == null)
            {
                return null;
            }

            Line3D worldClosestLine = new Line3D(worldPt0.Value, worldPt1.Value);
            // worldLine.Length is the length of the input line, so with maintainsL0 the snapped
            // line keeps the original length instead of the distance between the detected centres.
            return maintainsL0 ? MoveBothLinePointsToKeepDistance(mapper, worldClosestLine, worldLine.Length) : worldClosestLine;
        }
        
        private static Line3D MoveBothLinePointsToKeepDistance(IDisplayCoordinatesMapper mapper, Line3D worldLine, double worldDistance)
        {
            // The midpoint stays fixed and each half is set to half the target length. For
            // example, a target of 10 with snapped endpoints 12 apart moves each end 1 unit
            // inward.
            Point3D center = (worldLine.Pt0 + worldLine.Pt1) * 0.5;
            Line3D line0 = new Line3D(center, worldLine.Pt0);
            Line3D line1 = new Line3D(center, worldLine.Pt1);
            Point3D pt0 = line0.GetEndPointForLength(worldDistance * 0.5);
            Point3D pt1 = line1.GetEndPointForLength(worldDistance * 0.5);
            Line3D sizeLine = new Line3D(pt0, pt1);
            return PlaceLineOnSurface(mapper, worldDistance, sizeLine);
        }

        public static Line3D PlaceLineOnSurface(IDisplayCoordinatesMapper mapper, double worldDistance, Line3D line)
        {
            // The minimum step is 0.05% of the target length, for example 0.005 for a length of
            // 10. The value 15 is passed as the iteration limit.
            double minStepSize = worldDistance * 0.0005;
            int numIterations = SurfaceLinePlacer.PlaceLineWithMapper(mapper, ref line, worldDistance, minStepSize, 15);
            double diff = Math.Abs(line.Length - worldDistance);
            string msg = $"Detected line in {numIterations} iterations within {diff:F3}{mapper.UnitName}.";
            // A count of zero is logged as inaccurate, but the placed line is returned either way.
            if (numIterations > 0)
            {
                Log.Debug(msg);
            }
            else
            {
                Log.Debug($"Inaccurate - {msg}");
            }

            return line;
        }
        
        private static (CameraPointPx closestPt0Px, CameraPointPx closestPt1Px)? FindClosestLinePx(CircleDetectionContext context, IReadOnlyList<CameraImageB> images,
            CameraPointPx pt0, CameraPointPx pt1)
        {
            (CameraPointPx, double)[] closestPt0Points = FindClosestCirclePoints(context, images, pt0);
            if (closestPt0Points.Length == 0)
            {
                return null;
            }
            
            (CameraPointPx closestPt0Px, double tr0) = closestPt0Points[0];
            // Candidates for the second endpoint are tried nearest first, and the first acceptable
            // one is used.
            foreach ((CameraPointPx closestPt1Px, double tr1) in FindClosestCirclePoints(context, images, pt1))
            {
                // Points on different cameras are accepted without a distance check, because their
                // pixel coordinates are not comparable.
                if (closestPt0Px.CameraIndex != closestPt1Px.CameraIndex)
                {
                    return (closestPt0Px, closestPt1Px);
                }

                // On the same camera the centres must be farther apart than the sum of their
                // radii, so the two ends cannot land on one circle. For example, radii 4 and 5
                // need a distance above 9 px. If no candidate qualifies, the method returns null.
                if (closestPt0Px.PointPx.DistanceTo(closestPt1Px.PointPx) > tr0 + tr1)
                {
                    return (closestPt0Px, closestPt1Px);
                }
            }

            return null;
        }
        
        private static (CameraPointPx, double)[] FindClosestCirclePoints(CircleDetectionContext context, IReadOnlyList<CameraImageB> images, CameraPointPx camPt)
        {
            // The window side is twice this value, so zero or a negative value would give an empty
            // or invalid window.
            if (context.MaxSearchDistancePx <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(context.MaxSearchDistancePx));
            }
            
            // pravi se rectangle lookup pa se trazi krug u njemu
            int rectSide = 2 * context.MaxSearchDistancePx;
            // Builds a square around the projected pixel, truncated to integers. For example, a
            // MaxSearchDistancePx of 20 gives a 40×40 window.
            Rectangle2I sizeLookupRect = Rectangle2I.CreateFromCenterPoint(camPt.PointPx.RoundTowardsZero(), new Size2I(rectSide, rectSide));
            CameraImageB cameraImageB = images[camPt.CameraIndex];
            // Clips the window to the image bounds. A projection lying wholly outside the image
            // leaves zero area, which yields no candidates.
            sizeLookupRect = new Rectangle2I(cameraImageB.Image.Size).IntersectWith(sizeLookupRect);
            if (sizeLookupRect.Area == 0)
            {
                return Array.Empty<(CameraPointPx, double)>();
            }
            
            SubGridAlias<byte> detectGrid = cameraImageB.Image.GetSubGridAlias(sizeLookupRect);
            List<CircleShape> shapes = context.Detector.Detect(detectGrid);

            // shapes nema CameraIndex i koordinate su u odnosu na source
            Point2D offsetPx = sizeLookupRect.TopLeft.ToPoint2D();
            return shapes
                .Select(c => (new CameraPointPx(camPt.CameraIndex, c.CenterPx + offsetPx, WorldMappingResult.NotFound), c.RadiusPx))
                .OrderBy(pair => pair.Item1.PointPx.DistanceTo(camPt.PointPx))
                .ToArray();
        }
    }
}
