using System.Collections.Generic;

namespace Privenex.Domain.Cameras
{
	/// <summary>
	/// A factory for ICameraGroupManager.
	/// </summary>
	public interface ICameraGroupManagerFactory
	{
		/// <summary>
		/// Creates a new wrapper for cameras.
		/// </summary>
		/// <param name="cameraIds"></param>
		/// <returns></returns>
		ICameraGroupManager Create(IReadOnlyList<string> cameraIds);
	}
}
