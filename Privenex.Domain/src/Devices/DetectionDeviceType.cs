using System;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// Types of detection devices, which can be detected automatically.
	/// </summary>
	[Flags]
	public enum DetectionDeviceType
	{
		/// <summary>
		/// No device specified.
		/// </summary>
		None = 0,

		/// <summary>
		/// Advantech ADAM 6017/6024.
		/// </summary>
		AdvantechInput = 1,

		/// <summary>
		/// Advantech ADAM 6052.
		/// </summary>
		AdvantechOutput = 2,

		/// <summary>
		/// Pulse generator connected to commport.
		/// </summary>
		PulseGen = 4,

		/// <summary>
		/// Light control connected to commport.
		/// </summary>
		LightControl = 8,

		/// <summary>
		/// Generic serial device. Any device online via COM port, such as calibration panel.
		/// </summary>
		ComPortDevice = 16,

		/// <summary>
		/// All device types.
		/// </summary>
		All = AdvantechInput | AdvantechOutput | PulseGen | LightControl | ComPortDevice
	}
}
