namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Mode of measurement.
	/// </summary>
	public enum MeasurementMode
	{
		/// <summary>
		/// Only run the method (detect probes, compute 3d values and give it to outputs).
		/// </summary>
		Run = 0,

		/// <summary>
		/// Run the method and start recording (save images to data source folder).
		/// </summary>
		RunWithRecording = 1,

		/// <summary>
		/// Run the method in a playback mode (from images saved to data source file).
		/// </summary>
		Playback = 2
	}
}
