/*
 * Configurable panel view model with a running flag, its change event, and device detaching.
 */
using System;

namespace SyncApp.ViewModels
{
	public interface IDeviceControlPanelViewModel : IConfigurableViewModel
	{
		bool IsRunning { get; set; }
		event EventHandler? IsRunningChanged;
		void DetachDevice();
	}
}
