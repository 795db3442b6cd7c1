using CameraLibrary.Common.Dynamic;
using System.Collections.Generic;

namespace Privenex.Domain.Cameras
{
	/// <summary>
	/// A factory for DynamicRecorderGroup.
	/// </summary>
	public interface IDynamicRecorderGroupFactory
	{
		/// <summary>
		/// Creates a new recorder for high-speed cameras.
		/// </summary>
		/// <param name="cameraIds"></param>
		/// <returns></returns>
		DynamicRecorderGroup Create(IReadOnlyList<string> cameraIds);
	}
}
