using System.Collections.Generic;
using GalriNor.Types.Geometry;


namespace GalriNor.Types.Calibration
{
	/// <summary>Object with the ability to map camera IDs to their indexes and to access their primary AoIs.</summary>
	/// <remarks>
	/// Interface for classes that provide access to their primary camera configurations and AoIs (Areas of Interest).
	/// 
	/// Used in workflows where images are acquired from multiple cameras with different configurations,
	/// allowing managers to map camera IDs (e.g., "0", "1") to indexes, access IDs, and retrieve their associated AoIs for processing different camera image regions.
	/// 
	/// Extends <see cref="IPrimaryCameraIndexMapper"/> to provide both ID mapping and AoI access functionality.
	/// </remarks>
	public interface IPrimaryCameraAccessor : IPrimaryCameraIndexMapper
	{
		/// <summary>Gets the list of camera AoIs (Areas of Interest) that belong to first or second cameras in each pair.</summary>
		/// <param name="primaryNotSecondary">True if to return the first cameras' AoIs, false to return the second cameras' AoIs.</param>
		/// <returns>List of rectangular regions, one for each camera AoI, matching the order of camera IDs.</returns>
		List<Rectangle2I> GetImageAoIs(bool primaryNotSecondary);
	}
}
