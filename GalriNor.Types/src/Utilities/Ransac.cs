using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities;

/// <summary>
/// Random sample consensus (RANSAC) allows fitting the given data for presence of outliers.
/// </summary>
/// <typeparam name="TModel">Model type.</typeparam>
public class Ransac<TModel> where TModel : class
{
    /// <summary>
    /// Maximum number of fitting operation.
    /// </summary>
    public int MaxEvaluations { get; set; } = 1000;

    /// <summary>
    /// For each evaluation maximum number of sub-sampling operations.
    /// </summary>
    public int MaxSamplings { get; set; } = 100;

    /// <summary>
    /// Probability value of finding all inliers.
    /// </summary>
    public double ProbabilityForAllInliers { get; set; } = 0.99;

    /// <summary>
    /// Creates a new evaluation info structure to be used in <see cref="Compute"/> method.
    /// </summary>
    /// <returns>Empty structure instance.</returns>
    [Pure]
    public RansacComputationInfo<TModel> CreateEmptyInfo() => new();

    /// <summary>
    /// Performs the whole evaluation process until the best model is found.
    /// </summary>
    /// <param name="estimator">Model estimator.</param>
    /// <param name="info">Evaluation info.</param>
    [Pure]
    public void Compute(IRansacEstimator<TModel> estimator, RansacComputationInfo<TModel> info)
    {
        info.Init(MaxEvaluations);
        // With fewer points than a minimal sample, info stays in its empty state with BestModel
        // null.
        if (estimator.PopulationSize < estimator.MinSamples)
            return;

        var p = Math.Min(estimator.PopulationSize, estimator.MinSamples);
        var inliersList = new List<int>(estimator.PopulationSize);
        var rnd = new Random();
        var sampleIdxs = new int[p];
        // EvaluationsNeeded may shrink as good models appear; MaxEvaluations caps the loop even if
        // it grows.
        while (info.EvaluationsPerformed < info.EvaluationsNeeded && info.EvaluationsPerformed < MaxEvaluations)
        {
            var model = default(TModel);
            for (int i = 0; i < MaxSamplings; i++)
            {
                rnd.SampleFloyd(estimator.PopulationSize, sampleIdxs);
                // Invalid samples are skipped and still use up one of the MaxSamplings tries.
                if (!estimator.AllSamplesValid(sampleIdxs))
                    continue;

                model = estimator.FitModel(sampleIdxs);
                if (model != null)
                    break;
            }

            // If no usable model comes from MaxSamplings tries, the whole search stops and keeps
            // whatever best model it already has.
            if (model == null)
                return;

            inliersList.Clear();
            // SetCopyIfBetter runs only when the model has enough inliers, so weak models never
            // replace the best one.
            if (estimator.ComputeInliers(model, inliersList, out double residual) &&
                info.SetCopyIfBetter(model, inliersList, residual))
            {
                // The needed count is derived from the best inlier ratio; with 80 of 100 inliers,
                // 2 samples and 0.99, it is log(0.01)/log(0.36), about 4.5, truncated to 4.
                info.EvaluationsNeeded = GetMaxEvalCount(estimator, inliersList.Count);
            }
            info.EvaluationsPerformed++;
        }
    }

    private int GetMaxEvalCount(IRansacEstimator<TModel> estimator, int inlierCount)
    {
        var pAll = 1 - ProbabilityForAllInliers;
        // A probability of 1 or more cannot be met by any finite count, so the cap is used.
        if (pAll <= 0)
            return MaxEvaluations;
        var pIn = (double)inlierCount / estimator.PopulationSize;
        var pInS = 1 - Math.Pow(pIn, estimator.MinSamples);
        // When every point is an inlier, pIn is 1, and no further evaluations are needed.
        if (pInS <= 0)
            return 0;
        // With no inliers the log would be zero, so the cap is returned instead of dividing by
        // zero.
        if (pInS >= 1)
            return MaxEvaluations;
        var logPAll = Math.Log(pAll);
        var logPInS = Math.Log(pInS);
        // The cast truncates the count, so it may fall one short of the rounded value.
        return (int)(logPAll / logPInS);
    }
}
