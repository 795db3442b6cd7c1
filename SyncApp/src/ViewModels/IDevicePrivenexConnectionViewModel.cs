namespace SyncApp.ViewModels
{
	/// <summary>
	/// The Privenex link settings of the connected device, kept in its configuration file.
	/// </summary>
	public interface IDevicePrivenexConnectionViewModel : IConfigurableViewModel
	{
	}
}
