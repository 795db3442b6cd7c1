using System.Runtime.Serialization;

namespace Privenex.Domain.Cameras
{
	/// <summary>
	/// Synchronization mode.
	/// </summary>
	[DataContract(Name = "SynchronizationMode")]
	public enum SynchronizationMode
	{
		/// <summary>
		/// Cameras connected into one pulser.
		/// </summary>
		[EnumMember(Value = "MasterSlave")] MasterSecondary = 0,

		/// <summary>
		/// Cameras trigger squared wave once external signal occurs.
		/// </summary>
		[EnumMember(Value = "ExternalTrigger")] ExternalTrigger = 1
	}
}
