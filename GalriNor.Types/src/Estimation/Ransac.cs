using System;
using System.Collections.Generic;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Estimation;

/// <summary>
/// Provides a generic RANSAC algorithm.
/// </summary>
public class Ransac<TModel> where TModel:class
{
  /// <summary>
  /// The number of sampling trials per generated model.
  /// </summary>
  public int MaxSamplings { get; set; } = 100;
  
  /// <summary>
  /// The maximum number of generated models.
  /// </summary>
  public int MaxEvaluations { get; set; } = 1000;
  
  /// <summary>
  /// The probability to get a correct model with any of the desired inliers count.
  /// </summary>
  public double ProbabilityForAllInliers { get; set; } = 0.99;

  /// <summary>
  /// Computes the best model.
  /// </summary>
  /// <param name="estimator">The estimator to use.</param>
  /// <returns>The computed result.</returns>
  [Pure]
  public RansacComputationInfo<TModel>? Compute(IRansacEstimator<TModel> estimator)
  {
    // Sampling draws MinSamples distinct indexes out of the population, which is impossible when
    // there are fewer points than that.
    if (estimator.PopulationSize < estimator.MinSamples)
      throw new ArgumentException("Population size is smaller than the minimal number of samples.", nameof(estimator));

    var r = new Random();

    var curSamples = new int[estimator.MinSamples];
    var inliers = new List<int>(estimator.PopulationSize);

    TModel? bestModel = default;
    var bestInliers = new List<int>(estimator.PopulationSize);
    var bestResidual = double.MaxValue;

    int iterCount;
    int maxEvalCount = MaxEvaluations;
    // maxEvalCount can shrink inside the loop, so iterCount ends up as the number of models
    // actually evaluated.
    for (iterCount = 0; iterCount < maxEvalCount; iterCount++)
    {
      TModel? curModel = default;
      for (int smpls = 0; smpls < MaxSamplings; smpls++)
      {
        RandomSampler.SampleFloyd(r, estimator.PopulationSize, curSamples);

        bool validSamples = estimator.AllSamplesValid(curSamples);
        if (!validSamples)
          continue;

        curModel = estimator.FitModel(curSamples);
        if (curModel != null)
          break;
      }

      // If no fit succeeds in MaxSamplings draws, the computation ends with null unless an earlier
      // iteration already found a best model.
      if (curModel == null)
      {
        //we did not find a valid model yet
        if (bestModel == null)
          return null;
        break;
      }

      inliers.Clear();
      if (estimator.ComputeInliers(curModel, inliers, out double residual))
      {
        // More inliers always wins. A lower residual only breaks ties between equal inlier counts.
        if (inliers.Count > bestInliers.Count)
        {
          UpdateBestValues(ref bestModel, curModel, inliers, bestInliers, ref bestResidual, residual);
          // limit the number of evaluations by the probability of having found a model with all inliers
          maxEvalCount = GetMaxEvalCount(estimator, inliers.Count);
        }
        else if (inliers.Count == bestInliers.Count && residual < bestResidual)
        {
          UpdateBestValues(ref bestModel, curModel, inliers, bestInliers, ref bestResidual, residual);
        }
      }
    }

    // The final model is refitted to all best inliers. If bestInliers is empty because no model
    // had enough inliers, the outcome depends on how FitModel handles an empty list.
    TModel? refined = estimator.FitModel(bestInliers);
    if (refined != null)
    {
      // update the model with better one
      bestModel = refined;
    }

    if (bestModel == null)
      throw new InvalidOperationException("Failed to compute the best model.");

    return new RansacComputationInfo<TModel>(bestModel, bestInliers, bestResidual)
    {
      EvaluationsPerformed = iterCount,
      ModelFittedToAllInliers = refined != null
    };
  }

  [PureAttribute]
  private int GetMaxEvalCount(IRansacEstimator<TModel> estimator, int inlierCount)
  {
    double failureProbability = 1 - ProbabilityForAllInliers;

    // A probability of 1 or more would make the logarithm undefined, so the count falls back to
    // the configured maximum.
    if (failureProbability <= 0)
      return MaxEvaluations;

    var inlierProbability = (double) inlierCount / estimator.PopulationSize;
    // This is the standard RANSAC trial count, N = log(1-p) / log(1-w^m). For example, with p =
    // 0.99, w = 0.5 and m = 2, N = log(0.01)/log(0.75), about 16.
    double outlierSampleProbability = 1 - Math.Pow(inlierProbability, estimator.MinSamples);

    if (outlierSampleProbability <= 0)
      return 0;

    if (outlierSampleProbability >= 1)
      return MaxEvaluations;

    double numeratorLog = Math.Log(failureProbability);
    double denominatorLog = Math.Log(outlierSampleProbability);
    return (int) Math.Min(MaxEvaluations, numeratorLog / denominatorLog);
  }

  private static void UpdateBestValues(ref TModel? bestModel, TModel curModel,
    List<int> inliers, List<int> bestInliers, ref double bestResidual, double residual)
  {
    //assign the new best model
    bestModel = curModel;
    // The list is copied into bestInliers because the caller clears and reuses the inliers list on
    // every iteration.
    bestInliers.Clear();
    bestInliers.AddRange(inliers);
    bestResidual = residual;
  }
}
