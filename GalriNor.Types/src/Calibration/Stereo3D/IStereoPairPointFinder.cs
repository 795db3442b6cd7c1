using System;
using GalriNor.Types.Geometry;


namespace GalriNor.Types.Calibration.Stereo3D
{
	/// <summary>
	/// Interface for finding corresponding image points in stereo pairs and mapping physical world points to stereo image coordinates.
	/// </summary>
	public interface IStereoPairPointFinder
	{
		/// <summary>Gets the index of the stereo pair this instance is associated with (0-based).</summary>
		int PairIndex { get; }

		/// <summary>
		/// Gets a value indicating whether adjacent, correlation related methods
		/// are available and <see cref="UseEstimates"/> can be set.
		/// </summary>
		bool HasCorrelationOptions { get; }

		/// <summary>Gets or sets a value indicating whether estimated image points should be used.</summary>
		/// <value>True to enable estimate usage, false otherwise</value>
		/// <exception cref="InvalidOperationException">Thrown when trying to set the property on an instance without correlation options.</exception>
		bool UseEstimates { get; set; }

		/// <summary>
		/// Clears all stored image point estimates.
		/// </summary>
		void ClearEstimates();

		/// <summary>
		/// Finds the corresponding point in the adjacent stereo image for the specified point.
		/// Validates if the found point is within valid image bounds.
		/// </summary>
		/// <param name="imagePointPx">Point in the first stereo image to find correspondence for, in zero based pixels.</param>
		/// <returns>Found point and information if the point is considered valid - or null-result if search failed.</returns>
		(Point2D PtPx, bool Valid)? FindPointPx(Point2D imagePointPx);
	}
}
