/*
 * Wraps OpenCV for two matching computations: a RANSAC-estimated partial affine transform
 * (rotation, uniform scale, translation) between paired point sets, and the peak normalized
 * cross-correlation of a template over an image. Both convert inputs to OpenCV matrices that are
 * disposed once the result is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Types;
using OpenCvSharp;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Grid;

namespace Privenex.Domain.Computation;

public static class SimilarityTransform
{
    private const RobustEstimationAlgorithms Algorithm = RobustEstimationAlgorithms.RANSAC;
    private const double DefaultRansacThreshold = 7.0;


    /// <summary>
    /// Points pair up by position; maxDist is the reprojection threshold in pixels for a pair to
    /// count as an inlier, and the mask marks those pairs.
    /// </summary>
    public static AffineTransform2D ComputeRobust(IReadOnlyCollection<Point2D> pts0,
        IReadOnlyCollection<Point2D> pts1, out bool[] mask, double maxDist = DefaultRansacThreshold)
    {
        if (pts0.Count != pts1.Count)
        {
            throw new ArgumentException("Number of points must be the same.");
        }

        // Fewer than three pairs returns null with an all-false mask, without calling OpenCV.
        if (pts0.Count < 3)
        {
            mask = Enumerable.Repeat(false, pts0.Count).ToArray();
            return null;
        }

        // Arrays are used as they are; other collections are copied into arrays.
        var points0 = pts0 as Point2D[] ?? pts0.ToArray();
        var points1 = pts1 as Point2D[] ?? pts1.ToArray();

        using (var aMat = points0.ToSharedVectorRowMat())
        using (var bMat = points1.ToSharedVectorRowMat())
        using (var inliers = new Mat())
        using (var matrix = Cv2.EstimateAffinePartial2D(aMat, bMat, inliers, Algorithm, maxDist))
        {
            inliers.GetArray(out byte[] resultMask);
            mask = resultMask.Select(value => value > 0).ToArray();

            // Null when OpenCV finds no transform; the mask is filled either way.
            return matrix != null && !matrix.Empty() ? AffineTransform2D.CreateFromMat(matrix) : null;
        }
    }

    public static float ComputeCrossCorrelationCoefficient01(ImageB image, ImageB template)
    {
        using (var imageMat = image.ToSharedMat())
        using (var templateMat = template.ToSharedMat())
        using (var resultMat = new Mat())
        {
            Cv2.MatchTemplate(imageMat, templateMat, resultMat, TemplateMatchModes.CCoeffNormed);
            // With CCoeffNormed the maximum lies between -1 and 1, where 1 is a perfect match.
            resultMat.MinMaxLoc(out _, out double max);

            return (float)max;
        }
    }
}
