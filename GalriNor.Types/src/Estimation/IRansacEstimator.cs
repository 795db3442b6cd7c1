using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;


namespace GalriNor.Types.Estimation
{
	/// <summary>
	/// Interface for RANSAC (Random Sample Consensus) estimation of model parameters.
	/// Defines the contract for RANSAC estimators that can robustly fit models to data
	/// while identifying and excluding outliers from the data distribution.
	/// </summary>
	/// <typeparam name="TModel">The type of model to estimate (e.g., line, plane, conic section).</typeparam>
	public interface IRansacEstimator<TModel> where TModel : class
	{
		/// <summary>
		/// Gets the minimum number of samples required for model estimation[, and added validation].
		/// </summary>
		int MinSamples { get; }

		/// <summary>
		/// Gets the number of overall options to sample candidate points from.
		/// </summary>
		int PopulationSize { get; }

		/// <summary>
		/// Tries to estimate a model from a sample set using RANSAC principles.
		/// </summary>
		/// <param name="sampleIndexes">List of indexes to use as model estimation samples.</param>
		/// <returns>Fitted model or null if estimation failed (insufficient data or invalid samples).</returns>
		[Pure] TModel FitModel(IReadOnlyList<int> sampleIndexes);

		/// <summary>Validates if the provided set of indexes are allowed to generate a model from.</summary>
		/// <remarks>Note: This excludes data validity - that is a different exercise.</remarks>
		[Pure] bool AllSamplesValid(IReadOnlyList<int> sampleIndexes);

		/// <summary>
		/// Computes inliers and residuals for a given model against the dataset.
		/// Applies scoring and validation criteria to determine the best model fit.
		/// </summary>
		/// <param name="model">The model to evaluate against the dataset.</param>
		/// <param name="inliers">List of data point indexes that are considered inliers for the model.</param>
		/// <param name="residual">Average residual error for the defined inliers.</param>
		/// <returns>True if model has enough inliers and is a suitable candidate; false otherwise.</returns>
		[Pure] bool ComputeInliers(TModel model, List<int> inliers, out double residual);
	}
}
