namespace SyncApp.ViewModels
{
	/// <summary>
	/// The device-level actions of the connected device (version, reset, ...), shown through its
	/// data template.
	/// </summary>
	public interface IDeviceViewModel
	{
	}
}
