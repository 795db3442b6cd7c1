/*
 * Computes offset estimates from pixel points, one camera at a time. The constructor builds one
 * computer per camera model, paired with that camera's area of interest. ComputeOffsets picks a
 * computer by camera index, estimates positions from the points and the segment size, and reduces
 * those positions to a distance from the origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Computation;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Methods.Services
{
    public class ValsaBexoolEstimationService : IValsaBexoolEstimationService
    {
        private readonly ValsaBexoolComputer[] _valsaBexoolComputers;

        public ValsaBexoolEstimationService(
            IReadOnlyList<CameraModel> cameraModels,
            IReadOnlyList<Rectangle2I> imageAoIs)
        {
            if (cameraModels is null)
            {
                throw new ArgumentNullException(nameof(cameraModels));
            }

            if (imageAoIs is null)
            {
                throw new ArgumentNullException(nameof(imageAoIs));
            }

            // The two lists are paired by position, so camera i uses model i and area of interest
            // i.
            if (cameraModels.Count != imageAoIs.Count)
            {
                throw new ArgumentException("The input collections must have matching length.");
            }

            _valsaBexoolComputers = new ValsaBexoolComputer[cameraModels.Count];
            for (int i = 0; i < cameraModels.Count; i++)
            {
                _valsaBexoolComputers[i] = new ValsaBexoolComputer(cameraModels[i], imageAoIs[i], 0.0);
            }
        }

        public (double[]? optimizedOffsets, double linearFit, double spindleSpeed)
            ComputeOffsets(IReadOnlyList<CameraPointPx> cameraPointsPx, double segmentWidth, double segmentLength,
                bool tryOptimize)
        {
            // Only the first point's camera index is used, so all points go to that camera's
            // computer. An empty list fails here.
            int cameraIndex = cameraPointsPx[0].CameraIndex;
            var cameraPointsPxArray = cameraPointsPx.Select(item => item.PointPx).ToArray();
            var (positions, differences, localAngle, _) = _valsaBexoolComputers[cameraIndex].
                EstimatePositions(cameraPointsPxArray, segmentWidth,
                    segmentLength, tryOptimize);

            // This is the midpoint of the first two positions. For example, (0,0,10) and (0,0,20)
            // give the center (0,0,15) and a distance of 15.
            Point3D center = (positions[0] + positions[1]) * 0.5;
            double valsaBexoolDistanceFromZero = center.DistanceTo(Point3D.Zero);

            // The tuple is positional, so differences fills optimizedOffsets, localAngle fills
            // linearFit, and the distance fills spindleSpeed.
            return (differences, localAngle, valsaBexoolDistanceFromZero);
        }
    }
}
