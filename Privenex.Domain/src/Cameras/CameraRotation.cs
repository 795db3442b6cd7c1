using System.Runtime.Serialization;
using GalriNor.Types.Geometry;

namespace Privenex.Domain.Cameras
{
	/// <summary>
	/// Camera rotation.
	/// </summary>
	[DataContract(Name = "CameraRotation")]
	public enum CameraRotation
	{
		/// <summary>
		/// No rotation.
		/// </summary>
		[EnumMember(Value = "None")]
		None = 0,

		/// <summary>
		/// Rotate image left.
		/// </summary>
		[EnumMember(Value = "Left")]
		Left = 1,

		/// <summary>
		/// Rotate image right.
		/// </summary>
		[EnumMember(Value = "Right")]
		Right = 2
	}
}
