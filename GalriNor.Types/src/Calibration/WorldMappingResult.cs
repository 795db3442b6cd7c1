using System.Runtime.Serialization;


namespace GalriNor.Types.Calibration
{
	/// <summary>
	/// Mapping result enum to be returned when mapping an image coordinate to a physical world coordinate,
	/// which can be ambigous if the associated camera points being different perhaps depending on the viewing angle.
	/// </summary>
	[DataContract(Name = "WorldMappingResult", Namespace = "")]
	public enum WorldMappingResult
	{
		/// <summary>
		/// Found must stay 0. CameraPointPx omits default values when serializing, so an absent
		/// "Kind" deserializes as Found.
		/// </summary>
		[EnumMember(Value = "Found")] Found = 0,
		[EnumMember(Value = "Estimated")] Estimated = 1,
		[EnumMember(Value = "NotFound")] NotFound = 2,
		/// <summary>A world point projected into the image by the calibration.</summary>
		[EnumMember(Value = "Projected")] Projected = 3
	}
}
