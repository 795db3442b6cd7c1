using CameraLibrary.Common.HighSpeed;
using System.Collections.Generic;

namespace Privenex.Domain.Cameras
{
	/// <summary>
	/// A factory for IHighSpeedRecorderGroup.
	/// </summary>
	public interface IHighSpeedRecorderGroupFactory
	{
		/// <summary>
		/// Creates a new recorder for high speed cameras.
		/// </summary>
		/// <param name="cameraIds"></param>
		/// <returns></returns>
		HighSpeedRecorderGroup Create(IReadOnlyList<string> cameraIds);
	}
}
