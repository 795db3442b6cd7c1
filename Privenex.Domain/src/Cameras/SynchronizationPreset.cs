using System.Runtime.Serialization;

namespace Privenex.Domain.Cameras
{
	/// <summary>
	/// A predefined synchronization setting or custom. The presets may be adjusted for real cameras.
	/// </summary>
	[DataContract(Name = "SynchronizationPreset")]
	public enum SynchronizationPreset
	{
		/// <summary>
		/// Opto coupled, input=GPIO2, output=Opto coupled 1.
		/// </summary>
		[EnumMember(Value = "Flir")]
		FlirOptoCoupled = 0,

		/// <summary>
		/// Opto coupled, input=GPIO2, output=GPIO1.
		/// </summary>
		[EnumMember(Value = "FlirGpio")]
		FlirGpio = 1,

		/// <summary>
		/// Opto coupled, input=GPIO2, output=Opto coupled 1.
		/// </summary>
		[EnumMember(Value = "FlirBflyOptoCoupled")]
		FlirBflyOptoCoupled = 2,

		/// <summary>
		/// Opto coupled, input=Line 3 - inverted, output=Opto couploed - inverted.
		/// </summary>
		[EnumMember(Value = "BaslerOptoCoupled")]
		BaslerOptoCoupled = 3,

		/// <summary>
		/// Opto coupled, input=Line 4, output=Line 3.
		/// </summary>
		[EnumMember(Value = "BaslerGpio")]
		BaslerGpio = 4,

		/// <summary>
		/// Opto coupled, input=Line 3, output=Line 4.
		/// </summary>
		[EnumMember(Value = "Basler2")]
		Basler2 = 5,

		/// <summary>
		/// Daheng with gpio.
		/// </summary>
		[EnumMember(Value = "DahengOptoCoupled")]
		DahengOptoCoupled = 6,

		/// <summary>
		/// Opto coupled, input=GPIO0, output=GPIO1.
		/// </summary>
		[EnumMember(Value = "Daheng")]
		DahengGpio = 7,

		/// <summary>
		/// Opto coupled, input=Input 1, output=Output 1.
		/// </summary>
		[EnumMember(Value = "IdsPeakOptoCoupled")]
		IdsPeakOptoCoupled = 8,

		/// <summary>
		/// PELVEVO high speed cameras.
		/// </summary>
		[EnumMember(Value = "PelvevoHighSpeed")]
		PelvevoHighSpeed = 9,

		/// <summary>
		/// Phantom high-speed cameras.
		/// </summary>
		[EnumMember(Value = "PhantomHighSpeed")]
		PhantomHighSpeed = 10,


		/// <summary>
		/// Photron high-speed cameras.
		/// </summary>
		[EnumMember(Value = "PhotronHighSpeed")]
		PhotronHighSpeed = 11,

		/// <summary>
		/// Custom.
		/// </summary>
		[EnumMember(Value = "Custom")]
		Custom = 12
	}
}
