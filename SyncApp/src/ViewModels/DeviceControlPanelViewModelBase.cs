/*
 * Keeps the running state shared by device control panels. Setting IsRunning to a new value raises
 * PropertyChanged, then IsRunningChanged, then updates the taskbar busy state, in that order;
 * setting the same value does nothing. The configuration hooks are empty by default, and
 * subclasses must supply DetachDevice.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SyncApp.Domain.Services;
using SyncApp.WpfUtils;

namespace SyncApp.ViewModels;

public abstract class DeviceControlPanelViewModelBase : IDeviceControlPanelViewModel, IConfigurableViewModel, INotifyPropertyChanged
{
	private bool _isRunning;

	public abstract void DetachDevice();

	public bool IsRunning
	{
		get => _isRunning;
		set
		{
			if (_isRunning == value)
				return;

			_isRunning = value;
			OnPropertyChanged();
			IsRunningChanged?.Invoke(this, EventArgs.Empty);
			TaskbarProgressState.Instance.SetBusy(_isRunning);
		}
	}

	public event EventHandler? IsRunningChanged;

	public event PropertyChangedEventHandler? PropertyChanged;

	public virtual void LoadConfiguration(IConfigurationService configurationService)
	{
	}

	public virtual void SaveConfiguration(IConfigurationService configurationService)
	{
	}

	protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
