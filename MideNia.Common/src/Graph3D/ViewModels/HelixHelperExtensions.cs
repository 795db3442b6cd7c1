/*
 * Turns per-point tracked and reference positions into displacement vectors, and feeds them to a
 * vectors visual view model as start/end point pairs. GetDisplacementVectors pairs the two lists
 * by index. UpdateVectors checks that the list lengths match and clears the visual when no vectors
 * are given. Otherwise it streams two points per index from EnumerateVectorPoints, so the output
 * stays aligned with the input points.
 */
using Privenex.Application.Requests.Methods.Dtos;
using HelixHelper.Extensions;
using HelixHelper.ViewModels;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using System;
using System.Collections.Generic;

namespace MideNia.Common.Graph3D.ViewModels
{
    public static class HelixHelperExtensions
    {
        /// <summary>
        /// Subtracts the reference point from the tracked point at each index, and a null on either
        /// side gives a null vector. Example: tracked (3,2,1) and reference (1,1,1) give (2,1,0).
        /// Lists of different lengths throw before any work is done.
        /// </summary>
        public static IReadOnlyList<Vector3D?> GetDisplacementVectors(
            this IReadOnlyList<Point3D?> trackedPoints,
            IReadOnlyList<Point3D?> referencePoints)
        {
            if (trackedPoints.Count != referencePoints.Count)
                throw new ArgumentException($"The lengths of the input collections must match.", nameof(trackedPoints));

            var result = new Vector3D?[trackedPoints.Count];
            for (int i = 0; i < trackedPoints.Count; i++)
            {
                Point3D? trackedPoint = trackedPoints[i];
                Point3D? referencePoint = referencePoints[i];
                result[i] = trackedPoint.HasValue && referencePoint.HasValue ? trackedPoint.Value - referencePoint.Value : null;
            }

            return result;
        }

        public static void UpdateVectors
        (
            this IVectorsVisual3dVm vectorsVisual3dVm,
            MethodVectorOptionsDto vectorOptionsDto,
            IReadOnlyList<Point3D?> worldPoints,
            IReadOnlyList<Vector3D?>? vectors
        )
        {
            if (vectors is not null && vectors.Count != worldPoints.Count)
                throw new ArgumentException($"The lengths of the input collections must match.", nameof(worldPoints));

            // A null vector list means no vectors should be shown, so the visual is cleared
            // instead of updated.
            if (vectors is null)
            {
                vectorsVisual3dVm.ClearVectors();
                return;
            }

            // Strain vectors are drawn through the point in both directions, so they span twice
            // the scaled vector; other types start at the point.
            bool useBidirectionalVectors = vectorOptionsDto.DisplayedVectorType == DisplayedVectorTypeDto.Strain;
            var vectorPoints = EnumerateVectorPoints(worldPoints, vectors, vectorOptionsDto.VectorMultiplier, useBidirectionalVectors);
            vectorsVisual3dVm.UpdateVectors(vectorPoints);
        }

        private static IEnumerable<System.Windows.Media.Media3D.Point3D> EnumerateVectorPoints
        (
            IReadOnlyList<Point3D?> worldPoints,
            IReadOnlyList<Vector3D?> vectors,
            double vectorMultiplier,
            bool useBidirectionalVectors
        )
        {
            for (int i = 0; i < worldPoints.Count; i++)
            {
                Point3D? worldPt = worldPoints[i];
                Vector3D? vec = vectors[i];
                // A missing point or vector still yields an empty pair, so every input index maps
                // to exactly two output points.
                if (worldPt is null || vec is null)
                {
                    yield return Media3dExtensions.EmptyPoint;
                    yield return Media3dExtensions.EmptyPoint;
                }
                else
                {
                    // Example: point (0,0,0), vector (1,0,0) and multiplier 5 give
                    // (0,0,0)->(5,0,0) one-directional, or (-5,0,0)->(5,0,0) bidirectional.
                    Vector3D? scaledVector = vec * vectorMultiplier;
                    Point3D? start = useBidirectionalVectors ? worldPt - scaledVector : worldPt;
                    yield return start.ToMPoint3D();
                    Point3D? end = worldPt + scaledVector;
                    yield return end.ToMPoint3D();
                }
            }
        }
    }
}
