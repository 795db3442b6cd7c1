/*
 * Holds the assignment of one probe value to one output channel and decides whether that
 * assignment is complete for the device's type. Analog channels need a minimum strictly below the
 * maximum, incremental channels need a non-zero step, and digital channels need nothing; a channel
 * with no selected value always passes. Every settable property raises change notifications for
 * itself and for the validity flag it affects, and the clear command resets all four inputs.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Options;
using Prism.Commands;

namespace MideNia.Outputs.ViewModels.Assignment
{
    public partial class OutputChannelViewModel : INotifyPropertyChanged
    {
        private readonly OutputDeviceType _deviceType;
        /// <summary>
        /// Set only when the channel data is incremental; for other channels it stays null, so
        /// selecting a value adds no step size.
        /// </summary>
        private readonly double? _defaultIncrementSize;
        private ProbeComputedQuantityItem _selectedValue;
        private decimal? _minValue;
        private decimal? _maxValue;
        private double? _incrementSize;

        public OutputChannelViewModel(OutputChannelDto channelDto, OutputDeviceType deviceType)
        {
            _deviceType = deviceType;

            ChannelName = channelDto.Name;

            if (channelDto is IncrementalOutputChannelDto incrementalOutputChannel)
            {
                _defaultIncrementSize = incrementalOutputChannel.IncrementSize;
            }

            ClearValueAssignmentCommand = new DelegateCommand(ClearAssignedValue);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ChannelName { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is an analog output device and the user
        /// need to select a minimum and maximum value.
        /// </summary>
        public bool NeedMinMaxValue => _deviceType == OutputDeviceType.Analog;

        /// <summary>
        /// Requires both bounds in strict order: 0 and 10 pass, 5 and 5 fail, and a missing bound
        /// fails while a value is selected.
        /// </summary>
        public bool IsMinMaxValueRangeValid
            => !NeedMinMaxValue || SelectedValue == null || (MinValue.HasValue && MaxValue.HasValue && MinValue < MaxValue);

        /// <summary>
        /// Gets a value indicating whether the user needs to select an incremental size.
        /// </summary>
        /// <value><c>true</c> if an incremental output device is selected; otherwise, <c>false</c>.</value>
        public bool NeedIncrementSize => _deviceType == OutputDeviceType.Incremental;

        /// <summary>
        /// An unassigned channel, or any channel that is not incremental, always passes. Otherwise
        /// the size must be set and non-zero.
        /// </summary>
        public bool IsIncrementSizeValid
            => !NeedIncrementSize || SelectedValue == null || (IncrementSize.HasValue && Math.Abs(IncrementSize.Value) > double.Epsilon);

        public ProbeComputedQuantityItem SelectedValue
        {
            get => _selectedValue;
            set
            {
                // Equal values return early, so no notifications fire and the default step below
                // is not reapplied.
                if (Equals(value, _selectedValue)) return;
                _selectedValue = value;

                // Both validity flags depend on whether a value is selected, so they are
                // re-announced along with the selection itself.
                OnPropertyChanged(nameof(IsMinMaxValueRangeValid));
                OnPropertyChanged(nameof(IsIncrementSizeValid));
                OnPropertyChanged(nameof(SelectedValue));

                if (value != null)
                {
                    // A step already entered survives a change of selected value; only an empty
                    // step takes the channel default, so if the channel data gave 0.5, choosing a
                    // value while no step is set makes it 0.5.
                    if (this.IncrementSize == null)
                    {
                        this.IncrementSize = _defaultIncrementSize;
                    }
                }
            }
        }

        public decimal? MinValue
        {
            get => _minValue;
            set
            {
                if (Equals(value, _minValue)) return;
                _minValue = value;

                OnPropertyChanged(nameof(IsMinMaxValueRangeValid));
                OnPropertyChanged(nameof(MinValue));
            }
        }

        public decimal? MaxValue
        {
            get => _maxValue;
            set
            {
                if (Equals(value, _maxValue)) return;
                _maxValue = value;

                OnPropertyChanged(nameof(IsMinMaxValueRangeValid));
                OnPropertyChanged(nameof(MaxValue));
            }
        }

        /// <summary>
        /// The validity check compares the absolute value with double.Epsilon, so 0 fails but a
        /// negative step such as -0.5 passes.
        /// </summary>
        public double? IncrementSize
        {
            get => _incrementSize;
            set
            {
                if (Equals(value, _incrementSize)) return;
                _incrementSize = value;

                OnPropertyChanged(nameof(IsIncrementSizeValid));
                OnPropertyChanged(nameof(IncrementSize));
            }
        }

        public ICommand ClearValueAssignmentCommand { get; }

        /// <summary>
        /// Digital channels need no extra input. An unknown device type throws instead of being
        /// treated as valid.
        /// </summary>
        public bool HasValidConfig()
        {
            switch (_deviceType)
            {
                case OutputDeviceType.Analog:
                    return IsMinMaxValueRangeValid;
                case OutputDeviceType.Digital:
                    return true;
                case OutputDeviceType.Incremental:
                    return IsIncrementSizeValid;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Clears the selection first, so both validity flags already report valid before the other
        /// inputs are emptied; the step goes back to null, not to the channel default.
        /// </summary>
        private void ClearAssignedValue()
        {
            this.SelectedValue = null;
            this.MinValue = null;
            this.MaxValue = null;
            this.IncrementSize = null;
        }
    }
}
