using System.Collections.Generic;

namespace GalriNor.Types.Utilities;

/// <summary>
/// Model information found by RANSAC.
/// </summary>
/// <typeparam name="TModel">Model type.</typeparam>
public class RansacComputationInfo<TModel> where TModel : class
{
    /// <summary>
    /// Best instance of the model found.
    /// </summary>
    public TModel? BestModel;

    /// <summary>
    /// Collection of point indexes representing the best fitting.
    /// </summary>
    public List<int>? BestInliers;

    /// <summary>
    /// Sum of residuals evaluated for the best model.
    /// </summary>
    public double BestResidual;

    /// <summary>
    /// How many iterations would be needed to find the best model.
    /// </summary>
    public int EvaluationsNeeded;

    /// <summary>
    /// Evaluations performed so far.
    /// </summary>
    public int EvaluationsPerformed;

    internal void TryToReevaluateBestModel(IRansacEstimator<TModel> estimator, bool computeFinalResidual)
    {
        // Without a model from the search there is nothing to refit, so the call does nothing.
        if (BestModel == null || BestInliers == null)
            return;

        // The refit uses all inliers of the best sample, not just the minimal sample, and counts
        // as one more evaluation.
        BestModel = estimator.FitModel(BestInliers);
        ++EvaluationsPerformed;
        // The refit may return null, and then the inliers are kept from the earlier model.
        if (computeFinalResidual && BestModel != null)
        {
            // Inliers and residual are recomputed against the refitted line, since it may accept a
            // different set of points.
            BestInliers.Clear();
            estimator.ComputeInliers(BestModel, BestInliers, out BestResidual);
        }
    }

    internal void Init(int maxEvaluations)
    {
        BestModel = null;
        BestInliers = null;
        BestResidual = double.MaxValue;
        EvaluationsPerformed = 0;
        // maxEvaluations is the first upper bound; better models may lower it as the search goes
        // on.
        EvaluationsNeeded = maxEvaluations;
    }

    internal bool SetCopyIfBetter(TModel model, IReadOnlyList<int> inliers, double residual)
    {
        // The model is kept by reference, but the inliers are copied, because the caller clears
        // and reuses its list on each evaluation.
        void SetModelCopy()
        {
            BestModel = model;
            BestInliers ??= new List<int>(inliers.Count);
            BestInliers.Clear();
            BestInliers.AddRange(inliers);
            BestResidual = residual;
        }

        if (BestInliers == null)
        {
            SetModelCopy();
            return true;
        }
        // More inliers always win, whatever the residual.
        if (inliers.Count > BestInliers.Count)
        {
            SetModelCopy();
            return true;
        }

        // On equal inlier counts a lower residual replaces the model but returns false, so the
        // caller does not recompute the needed evaluation count, which depends only on the count.
        if (inliers.Count == BestInliers.Count && residual < BestResidual)
        {
            SetModelCopy();
            return false;
        }

        return false;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return BestModel == null
            ? $"Failed to match model in {EvaluationsPerformed} evaluations."
            : $"Model '{BestModel}' matched {BestInliers?.Count} samples with " +
              $"residual {BestResidual:F3} in {EvaluationsPerformed} evaluations.";
    }
}
