using System.Threading.Tasks;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// HE callibration cube online codes.
	/// </summary>
	public interface IHeControllerDevice
	{
		/// <summary>
		/// True = the device is ready.
		/// </summary>
		bool IsReady { get; }

		/// <summary>
		/// Starts HE test.
		/// </summary>
		Task StartTest();

		/// <summary>
		/// Stops the generator, and actuator pumps and valves.
		/// </summary>
		/// <returns></returns>
		Task StopAll();


		/// <summary>
		/// Notifies about detected point center distance.
		/// </summary>
		/// <param name="distanceMm"></param>
		void NotifyPointCenterDistanceMm(double distanceMm);
	}
}
