using System.Runtime.Serialization;

namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Options of move-align algorithm.
	/// </summary>
	[DataContract(Name = "PreferredPointDirection")]
	public enum PointTrackingDirection
	{
		/// <summary>
		/// No restrictions on disturbances movability directions.
		/// </summary>
		[EnumMember(Value = "Any")]
		Original,

		/// <summary>
		/// Preferred axial direction.
		/// </summary>
		[EnumMember(Value = "Axial")]
		Axial,

		/// <summary>
		/// Preferred transversal direction.
		/// </summary>
		[EnumMember(Value = "Transversal")]
		Transversal
	}
}
