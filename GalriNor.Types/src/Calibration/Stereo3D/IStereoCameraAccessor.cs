using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace GalriNor.Types.Calibration.Stereo3D
{
	/// <summary>Object with the ability to map stereo camera IDs to their indexes and to access their primary AoIs.</summary>
	/// <remarks>
	/// Interface for classes that provide access to their primary and secondary camera configurations and AoIs (Areas of Interest).
	/// </remarks>
	public interface IStereoCameraAccessor : IStereoCameraIndexMapper, IPrimaryCameraIndexMapper, IPrimaryCameraAccessor
	{
		/// <summary>Gets the rectangular AoI (Area of Interest) of the single image pair for the specified camera index.</summary>
		/// <param name="cameraIndex">The index of the camera to access.</param>
		/// <returns>Rectangle defining the valid image region for the specified camera.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">Thrown if camera index is invalid.</exception>
		Rectangle2I GetImageAoI(int cameraIndex);

		/// <summary>Gets the native image pair (left and right camera images) for a specific stereo pair.</summary>
		/// <param name="pairIndex">Index of the stereo camera pair (0 to PairCount-1).</param>
		/// <returns>Tuple containing left camera image (x=0) and right camera image (x=1).</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">Thrown if pair index is invalid.</exception>
		/// <exception cref="System.InvalidOperationException">Thrown if current image is not null.</exception>
		RetainableList<CameraImageB> GetImagePair(int pairIndex);
	}
}
