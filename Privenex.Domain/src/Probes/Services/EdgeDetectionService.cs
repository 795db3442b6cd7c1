/*
 * Refines lines given in world coordinates by finding the nearest image edges along them in
 * reference camera images. World lines are projected to per-camera pixel points. Each segment is
 * lengthened about its midpoint into a search range, and an edge detector runs from each end of
 * that range toward the middle. Found edges replace the endpoints before mapping back to world
 * space. An aligned mode also fits one robust line through all detected start points and one
 * through all end points per camera, makes the two parallel, and snaps each segment's endpoints
 * onto them. Pixel line lists are changed in place, and every parallel loop writes only to its own
 * index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Domain.Probes.Reference.Common;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Tracking.ShapeDetectors;
using GalriNor.Types.Calibration;
using GalriNor.Types.Estimation;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Probes.Services
{
    public static  class EdgeDetectionService
    {
        
        
        /// <summary>
        /// Scale applied to each half of a segment when building its search range: 1.3 makes each
        /// half 30% longer, so an edge lying a little beyond a projected endpoint can still be
        /// reached.
        /// </summary>
        private const double DetectionOverlapFactor = 1.3;
        
        /// <summary>
        /// Returns, per line, whether an edge was found at the start and at the end, and overwrites
        /// linesPx in place with the adjusted points. Lines skipped for missing points or an
        /// unusable search range keep both flags false and stay unchanged.
        /// </summary>
        public static (bool Pt0Detected, bool Pt1Detected)[] DetectClosestEdgesPx(
            EdgeDetectionOptions options,
            IReadOnlyList<CameraImageB> referenceCameraImages,
            IList<(CameraPointPx? startPointPx, CameraPointPx? endPointPx)> linesPx)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (referenceCameraImages == null) throw new ArgumentNullException(nameof(referenceCameraImages));
            if (linesPx == null) throw new ArgumentNullException(nameof(linesPx));
            
            var detectorOptions = options.ToDomain();

            var flags = new (bool Pt0Detected, bool Pt1Detected)[linesPx.Count];
            // Each iteration reads and writes only index i of linesPx and flags, which is what
            // lets the loop run in parallel.
            Parallel.For(0, linesPx.Count, i =>
            {
                var original = linesPx[i];
                var searchPoints = GetDetectionRangeLine(original);
                
                var startPoint = original.startPointPx;
                Point2D? searchStart = searchPoints.startPointPx?.PointPx;
                
                var endPoint = original.endPointPx;
                Point2D? searchEnd = searchPoints.endPointPx?.PointPx;
                
                // GetDetectionRangeLine yields nulls when either endpoint is missing, when the
                // endpoints lie in different cameras or when they coincide, so this check covers
                // all of those cases.
                if (startPoint is null || searchStart is null || searchEnd is null)
                    return;

                // The start point's camera selects the image; GetDetectionRangeLine has already
                // required the end point to use the same camera.
                int camIdx = startPoint.Value.CameraIndex;
                var imageB = referenceCameraImages[camIdx].Image;

                // Because the search range is extended symmetrically, this equals the original
                // segment's midpoint; both searches run inward toward it from opposite ends.
                var dirPt = (searchStart.Value + searchEnd.Value) * 0.5; 
                
                var adjustedStart = EdgeDetector.Detect(detectorOptions, imageB, new Line2D(searchStart.Value, dirPt));
                var adjustedEnd = EdgeDetector.Detect(detectorOptions, imageB, new Line2D(searchEnd.Value, dirPt));
                
                flags[i] = (adjustedStart != null, adjustedEnd != null);
                
                // A detected edge is rescaled from the midpoint by WidthCorrectionFactor; where
                // nothing is detected the original pixel point is kept, not the extended search
                // point.
                var finalStart = adjustedStart != null 
                    ? new CameraPointPx(camIdx, AdjustPointPosition(options.WidthCorrectionFactor, adjustedStart.Value, dirPt), WorldMappingResult.Found)  
                    : original.startPointPx;
                var finalEnd = adjustedEnd != null 
                    ? new CameraPointPx(camIdx, AdjustPointPosition(options.WidthCorrectionFactor, adjustedEnd.Value, dirPt), WorldMappingResult.Found)  
                    : original.endPointPx;
                
                linesPx[i] =  (finalStart, finalEnd);
            });

            return flags;
        }

        #region ALIGNED

        /// <summary>
        /// For each camera, the lines whose endpoints both lie in that camera get plain edge
        /// detection. The detected start points and end points are then each fitted with a robust
        /// line, and the two lines are made parallel. Finally every width line's endpoints are
        /// moved to where the line through them crosses its camera's fitted lines.
        /// </summary>
        public static void DetectClosestAlignedEdgesPx(
            EdgeDetectionOptions options,
            IReadOnlyList<CameraImageB> images,
            IList<(CameraPointPx? startPointPx, CameraPointPx? endPointPx)> widthLines)
        {
            // Indexed by camera; entries stay null for cameras with too few detections, which
            // makes the snapping step leave those points unchanged.
            var pt0ImplicitLines = new ImplicitLine2D[images.Count];
            var pt1ImplicitLines = new ImplicitLine2D[images.Count];

            for (int camIdx = 0; camIdx < images.Count; camIdx++)
            {
                var relevantIdx = Enumerable.Range(0, widthLines.Count).Where(j => widthLines[j].startPointPx?.CameraIndex == camIdx && widthLines[j].endPointPx?.CameraIndex == camIdx).ToArray();
                var relevantLines = relevantIdx.Select(j => widthLines[j]).ToArray();
                // DetectClosestEdgesPx writes into the relevantLines array, so the loop below
                // copies the results back to their original positions in widthLines.
                var adjustedFlags = DetectClosestEdgesPx(options, images, relevantLines);
                for (int k = 0; k < relevantIdx.Length; k++)
                    widthLines[relevantIdx[k]] = relevantLines[k];
                
                // The Where index i matches adjustedFlags because both follow the order of
                // relevantLines; only points actually moved onto a detected edge feed the fits.
                var pt0Points = relevantLines.Where((o, i) => adjustedFlags[i].Pt0Detected && o.startPointPx != null).Select(o => o.startPointPx!.Value.PointPx).ToArray();
                var pt1Points = relevantLines.Where((o, i) => adjustedFlags[i].Pt1Detected && o.endPointPx != null).Select(o => o.endPointPx!.Value.PointPx).ToArray();
                
                if (pt0Points.Length >= 2 && pt1Points.Length >= 2)
                {
                    // The band scales with the first segment's pixel length: a first start and end
                    // point 40 px apart give a 2 px inlier threshold.
                    double inlierThreshold = pt0Points[0].DistanceTo(pt1Points[0]) * 0.05;
                    var fit0 = RobustFitter.FitLineGeometric(pt0Points, inlierThreshold, 0.99)?.BestModel;
                    var fit1 = RobustFitter.FitLineGeometric(pt1Points, inlierThreshold, 0.99)?.BestModel;

                    (fit0, fit1) = ComputeParallelLines(fit0, fit1, pt0Points, pt1Points);
                    
                    // ComputeParallelLines returns nulls if either robust fit failed, and the
                    // camera then gets no snapping lines.
                    pt0ImplicitLines[camIdx] = fit0?.ToImplicitLine2D();
                    pt1ImplicitLines[camIdx] = fit1?.ToImplicitLine2D();
                }
            }

            // Lines whose endpoints lie in different cameras also pass through here; each endpoint
            // looks up the fitted line of its own camera.
            Parallel.For(0, widthLines.Count, i =>
            {
                var startPtPx = widthLines[i].startPointPx;
                var endPtPx = widthLines[i].endPointPx;
                if (startPtPx is null || endPtPx is null)
                    return;
                var line = new Line2D(startPtPx.Value.PointPx, endPtPx.Value.PointPx);
                // A zero-length segment has no direction for the crossing line, so it is left as
                // it is.
                if (Math.Abs(line.Length) < double.Epsilon)
                    return;
                // Intersecting the segment's own line with the fitted lines slides each endpoint
                // along the segment's direction onto the shared edge line.
                var implLine = line.ToImplicitLine2D();
                
                startPtPx = AdjustPointPosition(pt0ImplicitLines[startPtPx.Value.CameraIndex], implLine, startPtPx.Value);
                endPtPx = AdjustPointPosition(pt1ImplicitLines[endPtPx.Value.CameraIndex], implLine, endPtPx.Value);

                widthLines[i] =  (startPtPx, endPtPx);
            });
        }
        
        #endregion
        
        /// <summary>
        /// Example: endpoints (0,0) and (10,0) have midpoint (5,0); each half of length 5 becomes
        /// 6.5, giving a range from (-1.5,0) to (11.5,0). The camera of each input point is kept.
        /// </summary>
        public static (CameraPointPx? startPointPx, CameraPointPx? endPointPx) GetDetectionRangeLine(
            (CameraPointPx? startPointPx, CameraPointPx? endPointPx) linePx)
        {
            if (linePx.startPointPx is null || 
                linePx.endPointPx is null || 
                 linePx.startPointPx.Value.CameraIndex != linePx.endPointPx.Value.CameraIndex || linePx.startPointPx.Value.PointPx.AlmostEqual(linePx.endPointPx.Value.PointPx, 0.000001))
                
                return (null, null);
            
            var pt0 = linePx.startPointPx!.Value.PointPx;
            var pt1 = linePx.endPointPx!.Value.PointPx;
            var middlePt = (pt0 + pt1) * 0.5;

            pt0 = AdjustPointPosition(DetectionOverlapFactor, pt0, middlePt);
            pt1 = AdjustPointPosition(DetectionOverlapFactor, pt1, middlePt);
            
            var adjCamPt0 = new CameraPointPx(linePx.startPointPx.Value.CameraIndex, pt0, WorldMappingResult.Found);  
            var adjCamPt1 = new CameraPointPx(linePx.endPointPx.Value.CameraIndex, pt1, WorldMappingResult.Found);
                
            return (adjCamPt0, adjCamPt1);
        }
        
        /// <summary>
        /// Falls back to the unchanged point when the camera has no fitted line or when
        /// GetIntersection returns null.
        /// </summary>
        private static CameraPointPx? AdjustPointPosition(
            ImplicitLine2D? targetLine, ImplicitLine2D perpendicularLine, CameraPointPx camPt0)
        {
            if (targetLine is null)
                return camPt0;
            var intersPt0 = targetLine.GetIntersection(perpendicularLine);
            return intersPt0 is null 
                ? camPt0 
                : new CameraPointPx(camPt0.CameraIndex, intersPt0.Value, WorldMappingResult.Found);
        }

        /// <summary>
        /// Rescales the distance from midPt along the line from midPt through ptToAdjust: a
        /// distance of 4 with factor 1.3 becomes 5.2, while a factor below 1 pulls the point toward
        /// midPt.
        /// </summary>
        private static Point2D AdjustPointPosition(double widthFactor, Point2D ptToAdjust, Point2D midPt)
        {
            double offsetDist = ptToAdjust.DistanceTo(midPt) * widthFactor;
            return new Line2D(midPt, ptToAdjust).GetEndPointForLength(offsetDist);
        }

        /// <summary>
        /// Runs the world-to-pixel, edge detection and pixel-to-world round trip; any line that
        /// cannot be rebuilt comes back as its original world line, so the result has one entry per
        /// input line.
        /// </summary>
        [SuppressMessage("ReSharper", "EmptyGeneralCatchClause")]
        internal static Line3D?[] CreateEdgeAdjustedWorldLines(
            EdgeDetectionOptions options,
            IReadOnlyList<CameraImageB> referenceCameraImages,
            IDisplayCoordinatesMapper mapper,
            IReadOnlyList<Line3D?> worldLines,
            bool alignEdges)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (referenceCameraImages == null) throw new ArgumentNullException(nameof(referenceCameraImages));
            if (mapper == null) throw new ArgumentNullException(nameof(mapper));
            if (worldLines == null) throw new ArgumentNullException(nameof(worldLines));
            
            var linesPx = ConvertWorldLinesToPx(mapper, worldLines);
            if (alignEdges)
            {
                DetectClosestAlignedEdgesPx(options, referenceCameraImages, linesPx);
            }
            else
            {
                DetectClosestEdgesPx(options, referenceCameraImages, linesPx);
            }
            return ConvertPxLinesToWorld(mapper, worldLines, linesPx);
        }

        /// <summary>
        /// Detects edges on every world line without alignment and fits one line through the
        /// midpoints of the resulting world lines. It reports their average length through
        /// averageLength, which stays 0 when no line survives.
        /// </summary>
        [SuppressMessage("ReSharper", "EmptyGeneralCatchClause")]
        public static Line3D? FitLineToDetectedClosestEdge(
            EdgeDetectionOptions options,
            IReadOnlyList<CameraImageB> referenceCameraImages,
            IReadOnlyList<Line3D?> worldLines,
            IDisplayCoordinatesMapper mapper, double offset, out double averageLength)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (referenceCameraImages == null) throw new ArgumentNullException(nameof(referenceCameraImages));
            if (worldLines == null) throw new ArgumentNullException(nameof(worldLines));
            if (mapper == null) throw new ArgumentNullException(nameof(mapper));

            averageLength = 0;
            var linesPx = ConvertWorldLinesToPx(mapper, worldLines);
            DetectClosestEdgesPx(options, referenceCameraImages, linesPx);
            var linesWorld = ConvertPxLinesToWorld(mapper, worldLines, linesPx)
                                .Where(l => l.HasValue)
                                .Select(l => l!.Value)
                                .ToList();
            // After conversion only lines that were null on input are still null, because failed
            // lines fall back to their originals.
            if (linesWorld.Count <= 0)
                return null;
            
            // The average includes lines whose detection failed, since they come back at their
            // original length.
            averageLength = linesWorld.Average(l => l.Length);    
            var middleLine = FitLine(linesWorld);
            
            if (middleLine is null)
                return null;
            
            var normVec = middleLine.Value.GetVector();
            normVec = normVec.GetNormalizedVector();
            // This points from Pt1 back past Pt0, so the start is pushed away from Pt1 by offset:
            // Pt0 (0,0,0), Pt1 (10,0,0) and offset 2 give start (-2,0,0), while the end stays put.
            var surfVec = normVec.GetScaledVector(-1);

            return new Line3D(middleLine.Value.Pt0 + surfVec * offset, middleLine.Value.Pt1);
        }
        
        /// <summary>
        /// Rejects a non-positive diameter, then uses it as the cross-segment length in
        /// MoveWorldLineIntoEdgeAxis.
        /// </summary>
        public static Line3D DetectEdgesCenter(
            EdgeDetectionOptions options,
            IReadOnlyList<CameraImageB> referenceCameraImages,
            Line3D axisLineWorld, double samplePhysicalDiameter,
            IDisplayCoordinatesMapper mapper)
        {
            if (samplePhysicalDiameter <= 0)
                throw new ArgumentOutOfRangeException(nameof(samplePhysicalDiameter));
            
            return MoveWorldLineIntoEdgeAxis(
                options, referenceCameraImages,
                mapper, axisLineWorld, samplePhysicalDiameter);
        }

        /// <summary>
        /// Both lines take the averaged angle, and each distance is the mean of its points'
        /// projections onto the shared normal (x·cosθ + y·sinθ), which is the least-squares offset
        /// for a fixed angle. Returns nulls if any input is null.
        /// </summary>
        internal static (HesseLine2D pt0ParallelLine, HesseLine2D pt1ParallelLine) ComputeParallelLines(
            HesseLine2D? startLine, HesseLine2D? endLine, IReadOnlyList<Point2D> startPoints, IReadOnlyList<Point2D> endPoints)
        {
            if (startLine is null || endLine is null || startPoints is null || endPoints is null)
                return (null, null);

            double averageTheta = ComputeCentralLineTheta(startLine.Theta, endLine.Theta);
            
            // Rho is recomputed rather than reused because a fitted angle that differs by π from
            // the averaged one would flip the sign of its original rho.
            double avgRho0 = startPoints.Average(pt => pt.X * Math.Cos(averageTheta) + pt.Y * Math.Sin(averageTheta));
            double avgRho1 = endPoints.Average(pt => pt.X * Math.Cos(averageTheta) + pt.Y * Math.Sin(averageTheta));

            return (new HesseLine2D(avgRho0, averageTheta), new HesseLine2D(avgRho1, averageTheta));
        }

        /// <summary>
        /// Averages two line angles, treating θ and θ+π as the same direction.
        /// </summary>
        internal static double ComputeCentralLineTheta(double firstTheta, double secondTheta)
        {
            // Normalize angles to [0, π)
            if (firstTheta < 0)
                firstTheta += Math.PI * 2;
            if(firstTheta > Math.PI)
                firstTheta -= Math.PI;
            if (secondTheta < 0)
                secondTheta += Math.PI * 2;
            if(secondTheta > Math.PI)
                secondTheta -= Math.PI;

            // If angles are 180° away by mistake, convert them properly
            if (Math.Abs(firstTheta - secondTheta) >= Math.PI / 2)
            {
                // Example: 0.1 and 3.1 differ by more than π/2, and 3.1 is the same direction as
                // about -0.04, so the result is about 0.03 rather than the near-perpendicular 1.6
                // a plain mean would give.
                return (firstTheta + secondTheta - Math.PI) * 0.5;
            }

            return (firstTheta + secondTheta) * 0.5;
        }

        #region Conversion W <-> Px
        
        /// <summary>
        /// Builds a cross segment of length sampleDimension through each end of the axis,
        /// perpendicular to it in the XY plane. Edge detection moves both ends of each cross
        /// segment onto the sample's edges, and the midpoints of the moved segments become the new
        /// axis ends.
        /// </summary>
        internal static Line3D MoveWorldLineIntoEdgeAxis(
            EdgeDetectionOptions options,
            IReadOnlyList<CameraImageB> referenceCameraImages,
            IDisplayCoordinatesMapper mapper, 
            Line3D worldAxisLine, double sampleDimension)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (referenceCameraImages == null) throw new ArgumentNullException(nameof(referenceCameraImages));
            if (mapper == null) throw new ArgumentNullException(nameof(mapper));
            if (worldAxisLine.Length <= 0) throw new ArgumentOutOfRangeException(nameof(worldAxisLine));
            if (sampleDimension <= 0) throw new ArgumentOutOfRangeException(nameof(sampleDimension));

            // Half the dimension on each side, so each cross segment spans sampleDimension centred
            // on its axis point.
            var offset = sampleDimension * 0.5;
            
            // Calculate shifted pt0 and pt1 in mm
            var lineVec2D = worldAxisLine.ToLine2D().GetVector().GetNormal().Get1Normalized();
            // With Z at zero, the cross segments stay at the same height as the axis points they
            // pass through.
            var lineVec3D = new Vector3D(lineVec2D.X, lineVec2D.Y, 0);
            var pt0Start = worldAxisLine.Pt0 + lineVec3D * offset;
            var pt0End = worldAxisLine.Pt0 + lineVec3D * (-offset);
            var pt0Line = new Line3D(pt0Start, pt0End);
            var pt1Start = worldAxisLine.Pt1 + lineVec3D * offset;
            var pt1End = worldAxisLine.Pt1 + lineVec3D * (-offset);
            var pt1Line = new Line3D(pt1Start, pt1End);
            
            // Convert to px value
            var pt0PxAdjusted = CreateEdgeAdjustedWorldLines(options, referenceCameraImages, mapper,
                        [pt0Line, pt1Line], false);
            // Keeps the unchanged axis if either cross segment has no result.
            if (pt0PxAdjusted[0] is null || pt0PxAdjusted[1] is null)
                return worldAxisLine;
            
            // Compute line from adjusted pts
            var start = (pt0PxAdjusted[0]!.Value.Pt0 + pt0PxAdjusted[0]!.Value.Pt1) * 0.5;
            var end = (pt0PxAdjusted[1]!.Value.Pt0 + pt0PxAdjusted[1]!.Value.Pt1) * 0.5;
            double length = worldAxisLine.Length;            
            // The direction comes from the two midpoints, but the end is placed so the original
            // axis length is kept: an axis of length 50 stays 50 even if the midpoints are 49.8
            // apart.
            var endPoint = new Line3D(start, end).GetEndPointForLength(length);
            
            return new Line3D(start, endPoint);
        }

        /// <summary>
        /// Indexes match originalWorldLines. A line is rebuilt only when both pixel endpoints exist
        /// and both map back to world points; otherwise the original entry, possibly null, is
        /// copied.
        /// </summary>
        private static Line3D?[] ConvertPxLinesToWorld(
            IDisplayCoordinatesMapper mapper,
            IReadOnlyList<Line3D?> originalWorldLines,
            IList<(CameraPointPx? startPointPx, CameraPointPx? endPointPx)> detectedLinesPx)
        {
            var adjustedWorldLines= new Line3D?[originalWorldLines.Count];
            Parallel.For(0, originalWorldLines.Count, i =>
            {
                var linePx = detectedLinesPx[i];
                if (linePx.startPointPx.HasValue && linePx.endPointPx.HasValue)
                {
                    var pt1 = mapper.SingleImageToWorld(linePx.startPointPx.Value)?.wPt;
                    var pt2 = mapper.SingleImageToWorld(linePx.endPointPx.Value)?.wPt;
                    if (pt1.HasValue && pt2.HasValue)
                    {
                        adjustedWorldLines[i] = new Line3D(pt1.Value, pt2.Value);
                        return;
                    }
                }
                adjustedWorldLines[i] = originalWorldLines[i];
            });
            return adjustedWorldLines;
        }

        /// <summary>
        /// Null world lines leave their slot as (null, null), which the detection steps skip; the
        /// array is returned as IList so later steps can overwrite entries in place.
        /// </summary>
        private static IList<(CameraPointPx? startPointPx, CameraPointPx? endPointPx)> ConvertWorldLinesToPx(IDisplayCoordinatesMapper mapper, IReadOnlyList<Line3D?> worldLines)
        {
            var arr = new (CameraPointPx? startPointPx, CameraPointPx? endPointPx)[worldLines.Count];
            for (int i = 0; i < worldLines.Count; i++)
            {
                var line = worldLines[i];
                if (!line.HasValue) continue;
                
                var pt0 = mapper.WorldToSingleImage(line.Value.Pt0);
                var pt1 = mapper.WorldToSingleImage(line.Value.Pt1);
                arr[i] = (pt0, pt1);
            }
            return arr;
        }
        #endregion
        
        /// <summary>
        /// Fits a 3D line by orthogonal regression through the width lines' midpoints, then trims
        /// it to the points GetIntersection returns against the first and last width line, so list
        /// order decides the ends. Fewer than two lines, or any failed step, yields null.
        /// </summary>
        private static Line3D? FitLine(IReadOnlyCollection<Line3D> widthLines)
        {
            var middlePoints = widthLines.Select(l => l.GetMiddlePoint()).ToList();    
            if(middlePoints.Count < 2)
                return null;

            var result = OrthogonalRegression.Fit3D(middlePoints);
            var line = result?.ToLine3D();
            if (line is null)
                return null;
            
            var ptClosestStart = line.Value.GetIntersection(widthLines.First());
            var ptClosestEnd = line.Value.GetIntersection(widthLines.Last());

            if (ptClosestStart is null || ptClosestEnd is null)
                return null;
            
            return new Line3D(ptClosestStart.Value, ptClosestEnd.Value);
        }
    }
}
