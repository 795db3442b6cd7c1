/*
 * Settings for camera pose detection: correspondence finder options, a search point limit and two
 * image orientation flags.
 */
using Privenex.Application.Requests.Methods.Dtos;

namespace Privenex.Application.Requests.Calibration.Dtos
{
	public class CameraPoseDetectionSettingsDto
	{
		public CameraPoseDetectionSettingsDto(CorrespondenceFinderOptionsDto correspondenceFinderOptions)
		{
			CorrespondenceFinderOptions = correspondenceFinderOptions;
		}

		#region Properties

		/// <summary>
		/// Only the finder options come from the constructor; MaxSearchPointCount starts at 0 and
		/// both flags at false until set.
		/// </summary>
		public CorrespondenceFinderOptionsDto CorrespondenceFinderOptions { get; set; }
		public int MaxSearchPointCount { get; set; }
		public bool IsHorizontal { get; set; }
		public bool IsRotated180 { get; set; }

		#endregion
	}
}
