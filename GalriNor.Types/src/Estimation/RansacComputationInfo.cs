using System.Collections.Generic;

namespace GalriNor.Types.Estimation;

/// <summary>
/// Contains result information about model estimation performed by the <see cref="Ransac{TModel}"/> class.
/// </summary>
public class RansacComputationInfo<TModel> where TModel:class
{
  /// <summary>
  /// The best model.
  /// </summary>
  public TModel BestModel { get; }

  /// <summary>
  /// Indexes of inliers to the model.
  /// </summary>
  public List<int> BestInliers { get; }

  /// <summary>
  /// The final residual value.
  /// </summary>
  public double BestResidual { get; }

  /// <summary>
  /// True if the model was fitted to all inliers, suggesting a better fit.
  /// </summary>
  public bool ModelFittedToAllInliers { get; set; }

  /// <summary>
  /// The total number of evaluations performed.
  /// </summary>
  public int EvaluationsPerformed { get; set; }

  /// <summary>
  /// Initializes the new instance.
  /// </summary>
  /// <param name="bestModel">The best model.</param>
  /// <param name="bestInliers">Indexes of inliers to the model.</param>
  /// <param name="bestResidual">The final residual value.</param>
  public RansacComputationInfo(TModel bestModel, List<int> bestInliers, double bestResidual)
  {
    BestModel = bestModel;
    // The list is stored without copying, so changes made through BestInliers are visible to every
    // holder of this instance.
    BestInliers = bestInliers;
    BestResidual = bestResidual;
  }

  /// <summary>
  /// Returns string representation of this instance.
  /// </summary>
  public override string ToString()
  {
    // A leading "+" marks a model that was refitted to all of its inliers.
    string fit = ModelFittedToAllInliers ? "+" : "";
    return $"{fit}Model Points={BestInliers.Count} Residual={BestResidual:F3} Iters={EvaluationsPerformed}";
  }
}
