/*
 * Answer to the supported-extensions query: one extension for camera model files and one for 2D
 * calibration files, each stored unchecked.
 */
namespace Privenex.Application.Requests.Calibration.Dtos
{
	public class CameraModelFileExtensionsDto
	{
		public CameraModelFileExtensionsDto(string cameraModelFileExtension, string calibration2dFileExtension)
		{
			CameraModelFileExtension = cameraModelFileExtension;
			Calibration2dFileExtension = calibration2dFileExtension;
		}

		#region Properties

		public string CameraModelFileExtension { get; }

		public string Calibration2dFileExtension { get; }

		#endregion
	}
}
