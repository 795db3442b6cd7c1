using System.Collections.Generic;


namespace GalriNor.Types.Calibration.Stereo3D
{
	/// <summary>
	/// Interface for mapping stereo camera IDs to their indexes.
	/// Provides bidirectional mapping between camera IDs, camera indexes, stereo pair indexes,
	/// and also organizes camera pairs into left and right camera sets.
	/// </summary>
	public interface IStereoCameraIndexMapper : IPrimaryCameraIndexMapper
	{
		/// <summary>Gets the total number of stereo camera pairs.</summary>
		/// <value>The number of stereo camera pairs in this mapper.</value>
		int PairCount { get; }

		/// <summary>
		/// Gets the list of stereo camera pairs in this mapper.
		/// </summary>
		/// <remarks>Order corresponds to consecutive for iteration through stereo pair indexes.</remarks>
		IReadOnlyList<StereoCameraPair> Pairs { get; }

		/// <summary>
		/// Gets the list of unique camera IDs in this mapper.
		/// </summary>
		/// <remarks>Order corresponds to the unique camera indexes (the same as <see cref="IPrimaryCameraIndexMapper.GetCameraIds"/>).</remarks>
		IReadOnlyList<string> UniqueCameraIds { get; }

		/// <summary>
		/// Retrieves the unique camera index for a specific camera identifier.
		/// </summary>
		/// <param name="cameraId">The camera identifier to look up.</param>
		/// <returns>The unique camera index associated with the specified camera identifier.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when <paramref name="cameraId"/> is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown when <paramref name="cameraId"/> does not match any camera in the system.</exception>
		int GetCameraIndex(string cameraId);

		/// <summary>
		/// Gets the camera index for the first or second camera of the specified stereo camera pair.
		/// </summary>
		/// <param name="stereoPairIndex">The index of the stereo camera pair (zero to <see cref="PairCount"/>-1).</param>
		/// <param name="firstNotSecond">True if to get the first camera, false if to get the second camera.</param>
		/// <returns>The zero-based index of the camera in the specified pair.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// Thrown when <paramref name="stereoPairIndex"/> is negative or greater than or equal to <see cref="PairCount"/> .
		/// </exception>
		int GetCameraIndex(int stereoPairIndex, bool firstNotSecond);

		/// <summary>
		/// Gets pair indexes the specified camera index belongs to.
		/// </summary>
		/// <param name="cameraIndex">The camera index to find the pair for.</param>
		/// <returns>
		/// Pair indexes and flags denoting for each one if the camera is the primary (true) or secondary (false) camera in the pair.
		/// </returns>
		/// <exception cref="System.ArgumentOutOfRangeException"> Thrown when <paramref name="cameraIndex"/> is less than zero or greater than or equal to the number of <see cref="UniqueCameraIds"/> .</exception>
		List<(int pairIndex, bool isPrimaryCamera)> GetPairIndex(int cameraIndex);
	}
}
