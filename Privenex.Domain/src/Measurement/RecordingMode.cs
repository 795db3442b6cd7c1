using System.Runtime.Serialization;

namespace Privenex.Domain.Measurement
{
	/// <summary>
	/// Recording mode.
	/// </summary>
	[DataContract(Name = "RecordingMode")]
	public enum RecordingMode
	{
		/// <summary>
		/// No recording.
		/// </summary>
		[EnumMember(Value = "Off")]
		Off = 0,

		/// <summary>
		/// Non-stop rolling images. Run control controls the status of video.
		/// </summary>
		[EnumMember(Value = "Temporary")]
		Temporary = 1,
		
		/// <summary>
		/// Dynamic image recording.
		/// </summary>
		[EnumMember(Value = "PostProcessing")]
		PostProcessing = 2
	}
}
