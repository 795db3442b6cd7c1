/*
 * Adds wireless-sync pulse progress to the device control panel. The constructor subscribes to the
 * connection-changed event and to three device events, and DetachDevice removes all four
 * subscriptions. Device events update the bound count, percent and infinite flag, but only while a
 * privenex connection exists. The stop command sends a stop through the TCP executor if one
 * exists. It then always clears IsRunning, resets progress and shuts the device down. The device
 * announcing that pulse generation stopped also triggers that same command, through the UI
 * dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Nito.Mvvm;
using Utils.Wpf.Ui;
using Utils.Wpf.Ui.Dialogs;
using SyncApp.Common;
using SyncApp.Domain.Devices;
using SyncApp.Domain.Managers;
using SyncApp.Domain.Services.Connections;
using SyncApp.Services;
using SyncApp.WpfUtils;

namespace SyncApp.ViewModels.WirelessSync;

public abstract class WirelessSyncControlPanelViewModelBase : DeviceControlPanelViewModelBase
{
	private readonly Serilog.ILogger _logger;
	private readonly AppConnections _appConnections;
	private readonly WirelessSyncDeviceBase _device;
	/// <summary>
	/// Starting at MinValue lets the first notification always pass the 0.5 s throttle;
	/// ResetPulseGenerationProgress does not touch it, so the throttle carries over between runs.
	/// </summary>
	private DateTime _lastPulseUpdate = DateTime.MinValue;

	private bool _isPulseGenerationInfinite = true;
	private int _generatedPulseCount;
	private int _pulseGenerationProgressPercent;
	private int _signalStrength;

	/// <summary>
	/// Every device handler below returns early while this is false, so no progress is shown
	/// without an privenex connection.
	/// </summary>
	public bool IsPrivenexConnected => _appConnections.PrivenexConnection != null;
	public bool IsPulseGenerationInfinite
	{
		get => _isPulseGenerationInfinite;
        private set
		{
			if(_isPulseGenerationInfinite == value)
				return;

			_isPulseGenerationInfinite = value;
			OnPropertyChanged();
		}
	}
	public int GeneratedPulseCount
	{
		get => _generatedPulseCount;
		private set
		{
			if(_generatedPulseCount == value)
				return;

			_generatedPulseCount = value;
            OnPropertyChanged();
		}
	}
	public int PulseGenerationProgressPercent
	{
		get => _pulseGenerationProgressPercent;
        private set
		{
			if(_pulseGenerationProgressPercent == value)
				return;

			_pulseGenerationProgressPercent = value;
			OnPropertyChanged();
		}
	}
	public int SignalStrength
	{
		get => _signalStrength;
        private set
		{
			if(_signalStrength == value)
				return;

			_signalStrength = value;
			OnPropertyChanged();
		}
	}

	public IAsyncRelayCommand OnClickStopMeasurementCommand { get; }
	/// <summary>
	/// Rebuilt on every connection change and null unless the connection is a TcpClientConnection.
	/// </summary>
	protected PrivenexCommandExecutor? PrivenexCommandExecutor;

	protected WirelessSyncControlPanelViewModelBase(Serilog.ILogger logger, IDialogService dialogService, DeviceErrorHandler deviceErrorHandler, AppConnections appConnections)
	{
		_logger = logger;
		_appConnections = appConnections;
		// Throws before any event is subscribed, so a failed construction leaves no handlers
		// attached to the connections or device.
		_device = appConnections.Device as WirelessSyncDeviceBase ?? throw new InvalidOperationException("Device must be a WirelessSyncDeviceBase.");

		_appConnections.PrivenexConnectionChanged += OnPrivenexConnectionChanged;
		// Called once directly so the executor and IsPrivenexConnected match a connection that
		// already exists, not only later changes.
		OnPrivenexConnectionChanged(this, EventArgs.Empty);
		_device.PulseGenerationStarted += OnPulseGenerationStarted;
		_device.PulseGenerationStopped += OnPulseGenerationStopped;
		_device.PulseInfoNotification += OnPulseInfoNotification;

		// Runs OnClickStopMeasurement behind a progress message; on failure the device is passed
		// to the error handler for communication errors.
		OnClickStopMeasurementCommand = AsyncCommandFactory.CreateWithProgress(
			_logger,
			dialogService,
			OnClickStopMeasurement,
			$"Stopping measurement on {_device.Name} [{_device.PortName}]",
			errorMessage: $"Failed to stop measurement on {_device.Name} [{_device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(_device));
    }

	private void OnPrivenexConnectionChanged(object? sender, EventArgs e)
	{
		// A non-TCP connection still counts as connected for IsPrivenexConnected but leaves the
		// executor null, so stopping skips the remote stop command.
		if (_appConnections.PrivenexConnection is TcpClientConnection tcpClientConnection)
		{
			PrivenexCommandExecutor = new PrivenexCommandExecutor(tcpClientConnection);
		}
		else
		{
			PrivenexCommandExecutor = null;
		}

		OnPropertyChanged(nameof(IsPrivenexConnected));
	}

	private void OnPulseGenerationStarted(object? sender, EventArgs e)
	{
		if (!IsPrivenexConnected)
			return;

		ResetPulseGenerationProgress();
		_logger.Information("Pulse generation started on {deviceName:l} [{portName:l}].", _device.Name, _device.PortName);
	}

	private void OnPulseGenerationStopped(object? sender, EventArgs e)
	{
		if (!IsPrivenexConnected)
			return;

        // Once OnClickStopMeasurement has cleared IsRunning, a later stopped event does nothing,
        // so a measurement the user already stopped is not stopped twice.
        if (!IsRunning)
            return;

		// The command runs on the UI dispatcher, and NotifyTask.Create observes its task instead
		// of awaiting it, so this handler returns at once.
		Application.Current.Dispatcher.BeginInvoke(() => { NotifyTask.Create(OnClickStopMeasurementCommand.ExecuteAsync(null)); });
		_logger.Information("Pulse generation completed on {deviceName:l} [{portName:l}].", _device.Name, _device.PortName);
	}

	private void OnPulseInfoNotification(object? sender, (int TotalDurationMilliseconds, int SingleRunDurationMilliseconds, int RunsCount) e)
	{
		if (!IsPrivenexConnected)
			return;

		var now = DateTime.Now;

		// Updated on every notification, before throttling, so an infinite run is detected at
		// once; a total duration of 0 means infinite.
		IsPulseGenerationInfinite = e.TotalDurationMilliseconds == 0;

		// Count and percent refresh at most twice a second; notifications inside 0.5 s are
		// dropped.
		if ((now - _lastPulseUpdate).TotalSeconds < 0.5)
			return;

		GeneratedPulseCount = e.RunsCount;

		// Percent changes only for finite runs: the runs done times the single run duration over
		// the total, so "CPI 3000|1000|1" gives 33.
		if (e.TotalDurationMilliseconds > 0)
			PulseGenerationProgressPercent = (int) ((double) e.RunsCount * e.SingleRunDurationMilliseconds / e.TotalDurationMilliseconds * 100);

		_lastPulseUpdate = now;
	}

	private async Task OnClickStopMeasurement()
	{
		// Returning here skips the finally block, so a panel that is not running is not reset and
		// its device is not shut down.
		if (!IsRunning)
			return;

		try
		{
			if (PrivenexCommandExecutor == null)
				return;

			await PrivenexCommandExecutor.StopMeasurementAsync();
		}
		finally
		{
			IsRunning = false;
			ResetPulseGenerationProgress();
            await _device.ShutdownAsync();
		}
	}

	/// <summary>
	/// Restores the constructor defaults: infinite mode on and every number at zero.
	/// </summary>
	private void ResetPulseGenerationProgress()
	{
		IsPulseGenerationInfinite = true;
		GeneratedPulseCount = 0;
		PulseGenerationProgressPercent = 0;
		SignalStrength = 0;
	}

	/// <summary>
	/// Clearing IsRunning also clears the taskbar busy state; the stop command stays usable after
	/// detaching.
	/// </summary>
	public override void DetachDevice()
	{
		IsRunning = false;

        _appConnections.PrivenexConnectionChanged -= OnPrivenexConnectionChanged;
		_device.PulseGenerationStarted -= OnPulseGenerationStarted;
		_device.PulseGenerationStopped -= OnPulseGenerationStopped;
		_device.PulseInfoNotification -= OnPulseInfoNotification;
	}
}
