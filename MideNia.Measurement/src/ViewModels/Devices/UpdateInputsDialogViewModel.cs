/*
 * Builds the list of running input devices for a dialog and preselects the channels that a method
 * already uses as input values. InitializeDevicesAsync must run first. It queries running devices
 * and global tracking settings through the mediator and wraps each device in a view model with the
 * default averaging seconds. It then selects the first device and marks the channels that match
 * the method's input value configs, using their stored settings. CreateDtos later flattens every
 * device's value configs back into DTOs, while setters skip unchanged values and raise
 * PropertyChanged for bindings.
 */
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Outputs.ViewModels.Assignment;
using MediatR;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Measurement.ViewModels.Devices
{
	public class UpdateInputsDialogViewModel : IUpdateInputsDialogViewModel, ICustomDialogViewModel, INotifyPropertyChanged
	{
		private readonly IMediator _mediator;
		private IReadOnlyCollection<InputDeviceViewModel> _inputDevices;
		private InputDeviceViewModel _selectedInputDevice;
		private bool _showCustomCloseButton;
		private string _customCloseButtonText;


		public UpdateInputsDialogViewModel(IMediator mediator)
		{
			_mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
			// Starts with an empty list so InputDevices and ActiveDeviceCount can be read before
			// InitializeDevicesAsync runs.
			InputDevices = new List<InputDeviceViewModel>();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public IReadOnlyCollection<InputDeviceViewModel> InputDevices
		{
			get => _inputDevices;
			private set
			{
				// Equals compares list references here, so a newly built list always counts as a
				// change even if its contents match.
				if (Equals(_inputDevices, value))
				{
					return;
				}
				_inputDevices = value;
				// ActiveDeviceCount is derived from InputDevices, so its change is raised whenever
				// the list is replaced.
				OnPropertyChanged(nameof(ActiveDeviceCount));
				OnPropertyChanged(nameof(InputDevices));
			}
		}

		public InputDeviceViewModel SelectedInputDevice
		{
			get => _selectedInputDevice;

			set
			{
				if (Equals(_selectedInputDevice, value))
				{
					return;
				}

				_selectedInputDevice = value;
				OnPropertyChanged(nameof(SelectedInputDevice));
			}
		}

		public int ActiveDeviceCount => InputDevices.Count;

		public async Task InitializeDevicesAsync(String methodId)
		{
			if (methodId == null)
			{
				throw new ArgumentNullException(nameof(methodId));
			}

            IReadOnlyList<InputDeviceDto> runningInputDevices =
                await _mediator.Send(new GetRunningInputDevices());
			var trackingSettings = await _mediator.Send(new GetGlobalTrackingSettings());

            // The global default averaging seconds is cast to decimal and given to every device
            // view model, so a setting of 5 becomes 5m on each device.
            InputDevices = runningInputDevices.Select(o =>
				new InputDeviceViewModel(o, (decimal)trackingSettings.DefaultAveragingSeconds)).ToList();

            // Always select the firs device by default.
            SelectedInputDevice = InputDevices.FirstOrDefault();

			// Only configs flagged as input values are passed on to channel selection.
			var methodInputConfigs = (await _mediator.Send(new GetComputedValuesConfigs(methodId))).Where(o => o.IsInputValue);

            SelectInputChannels(methodInputConfigs.ToList());
        }

		public IEnumerable<ValueConfigDto> CreateDtos()
		{
			// Concatenates the configs of every device in device order; an empty device list
			// yields an empty sequence.
			return InputDevices.SelectMany(dev => dev.CreateValueConfigDtos());
		}

		private void SelectInputChannels(IList<ValueConfigDto> selectedItems)
		{
			if (selectedItems == null)
			{
				throw new ArgumentNullException(nameof(selectedItems));
			}
            if (selectedItems.Count > 0)
			{
				if (!selectedItems.Any(o => o.IsInputValue))
				{
					throw new ArgumentException($"Only input values expected.");
				}
			}
			foreach(var inputValueConfig in selectedItems.Where(o => o.IsInputValue))
			{
				// Searches the channels of all devices for one whose channel name equals the
				// config's probe id; the first match wins, and a config with no matching channel
				// is skipped.
				InputChannelViewModel channelVm = InputDevices.SelectMany(o => o.Channels).FirstOrDefault(o => o.DeviceChannelName == inputValueConfig.ProbeId);
				if (channelVm != null)
				{
					// Copies the stored averaging, threshold, description and unit into the
					// channel's quantity so the channel shows the method's saved values.
					channelVm.IsSelected = true;
                    channelVm.ProbeValueQuantity.AveragingSec = inputValueConfig.AveragingSec;
					channelVm.ProbeValueQuantity.ThresholdValue = inputValueConfig.ThresholdValue;
                    channelVm.ProbeValueQuantity.ThresholdCondition = inputValueConfig.ThresholdCondition;
                    channelVm.ProbeValueQuantity.CustomDescription = inputValueConfig.CustomDescription;
                    channelVm.ProbeValueQuantity.QuantityItem.UnitName = inputValueConfig.UnitName;
				}
			}
    }


		// ICustomDialogViewModel

		bool ICustomDialogViewModel.ShowCustomCloseButton
		{
			get => _showCustomCloseButton;
			set
			{
				if (_showCustomCloseButton == value)
				{
					return;
				}

				_showCustomCloseButton = value;

				OnPropertyChanged(nameof(ICustomDialogViewModel.ShowCustomCloseButton));
			}
		}

		string ICustomDialogViewModel.CustomCloseButtonText
		{
			get => _customCloseButtonText;
			set
			{
				if(string.Equals(_customCloseButtonText, value))
				{
					return;
				}

				_customCloseButtonText = value;

				OnPropertyChanged(nameof(ICustomDialogViewModel.CustomCloseButtonText));
			}
		}

		private IDialogHost dialogHost;
		public IDialogHost DialogHost
		{
			get => dialogHost;
			set
			{
				if(Equals(dialogHost, value))
				{
					return;
				}

				dialogHost = value;

				OnPropertyChanged(nameof(IUpdateInputsDialogViewModel.DialogHost));
			}
		}



		/// <summary>
		/// Always allows the dialog to close, whatever the result.
		/// </summary>
		public bool OnClosing(DialogResult result)
		{
			return true;
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
