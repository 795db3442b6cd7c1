using System.Threading.Tasks;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// PIX Connect device.
	/// </summary>
	public interface IPixConnectDevice
	{
		/// <summary>
		/// True = the device is ready.
		/// </summary>
		bool IsReady { get; }

		/// <summary>
		/// Toggles embedded/unembbeded window mode.
		/// </summary>
		/// <remarks>Unembedded only forms a window up on the monitor, not nested into PRIVENEX2.</remarks>
		/// <param name="isEmbedded"></param>
		Task SetEmbedded(bool isEmbedded);

		/// <summary>
		/// Sets position of the child window.
		/// </summary>
		/// <remarks>Unembedded only forms a window up on the monitor, not nested into PRIVENEX2.</remarks>
		/// <param name="left"></param>
		/// <param name="top"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		Task SetWindowPosition(int left, int top, int width, int height);
	}
}
