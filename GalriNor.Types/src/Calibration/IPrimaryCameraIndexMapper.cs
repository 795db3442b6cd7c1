using System.Collections.Generic;


namespace GalriNor.Types.Calibration
{
	/// <summary>Object with the ability to map camera IDs to their indexes.</summary>
	/// <remarks>
	/// Interface for classes that provide access to their primary camera configurations and IDs.
	/// 
	/// Used in workflows where images are acquired from cameras configurations,
	/// allowing managers to map camera IDs (e.g., "0", "1") to indexes and to access IDs.
	/// </remarks>
	public interface IPrimaryCameraIndexMapper
	{
		/// <summary>Gets the list of camera IDs that belong to first or second cameras.</summary>
		/// <param name="primaryNotSecondary">True if to return the first cameras' IDs, false to return the second cameras' IDs.</param>
		/// <returns>List of camera IDs in order of the unique camera index (the same as <see cref="IStereoCameraIndexMapper.UniqueCameraIds"/>).</returns>
		List<string> GetCameraIds(bool primaryNotSecondary);

		/// <summary>Maps camera IDs to their unique index.</summary>
		/// <param name="cameraIds">List of camera IDs to map to indices.</param>
		/// <returns>List of unique camera indices corresponding to the input camera IDs.</returns>
		List<int> GetCameraIndices(IReadOnlyList<string> cameraIds);
	}
}
