/*
 * Represents one computed output value of a measurement method in the UI and lets the user tare it
 * or toggle tare-at-start. The constructor builds the probe quantity item for the base class. It
 * also builds a display name for the output channel and two Prism commands, whose enablement is
 * rechecked when availability, stopped state or value change. Taring while stopped adjusts the
 * shown value and the stored tare locally, then sends UpdateTareConfig. While running, taring only
 * flips the tared flag and sends ToggleTareComputedValue. Every request goes through the injected
 * mediator with the associated method id, and the command handlers start it without awaiting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Dtos;
using MideNia.Common.Options;
using MediatR;
using Prism.Commands;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;

namespace MideNia.Measurement.ViewModels.Data
{
    public sealed class OutputValueViewModel : MeasuredValueViewModelBase
    {
        private readonly string _associatedMethodId;
        private readonly IMediator _mediator;
        /// <summary>
        /// Offset held for this value; it is changed locally only when the measurement is stopped,
        /// and it is sent with UpdateTareConfig.
        /// </summary>
        private double _tareValue;
        private bool _tareAtStart;

        public OutputValueViewModel(string associatedMethodId, IMediator mediator, ComputedValueDescriptionDto dto, decimal defaultAveragingSec, System.Windows.Media.Color graphColor, int decimalPlaces, bool isAdminLoggedIn, bool isReadOnly, bool isThresholdSet)
            : base(CreateComputedQuantityItem(dto, defaultAveragingSec), dto.Origin, dto.IsAvailable, graphColor, decimalPlaces)
        {
            _associatedMethodId = associatedMethodId ?? throw new ArgumentNullException(nameof(associatedMethodId));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

            OutputChannelName = GetOutputChannelName(dto.AssociatedDevices, dto.AssociatedChannels);
            _tareValue = dto.TareValue;
            TareAtStart = dto.TareAtStart;
            IsAdminLoggedIn = isAdminLoggedIn;
            IsReadOnly = isReadOnly;
            IsThresholdSet = isThresholdSet;

            // Prism re-evaluates the CanExecute predicate whenever an observed property raises a
            // change, so the tare button becomes enabled once a reading arrives.
            ToggleTareValueCommand = new DelegateCommand(OnToggleTareValue, () => CanTareValue)
                .ObservesProperty(() => IsAvailable)
                .ObservesProperty(() => IsMeasurementStopped)
                .ObservesProperty(() => Value);

            ToggleTareAtStartCommand = new DelegateCommand(OnToggleTareAtStart, () => CanToggleTareAtStart)
                .ObservesProperty(() => IsAvailable)
                .ObservesProperty(() => IsMeasurementStopped);
        }

        /// <summary>
        /// Static because it runs as a base-constructor argument before the instance exists; a null
        /// AveragingSec in the dto falls back to defaultAveragingSec, e.g. null with a default of
        /// 1.5 gives 1.5.
        /// </summary>
        private static ProbeComputedQuantityItem CreateComputedQuantityItem(ComputedValueDescriptionDto dto, decimal defaultAveragingSec)
        {
            var quantityItem = dto.ValueType.ToComputedQuantityItem(dto.UnitName);
            var probeComputedQuantityItem = new ProbeComputedQuantityItem(dto.ProbeId, quantityItem);

            probeComputedQuantityItem.AveragingSec = dto.AveragingSec ?? defaultAveragingSec;
            probeComputedQuantityItem.CustomDescription = dto.CustomDescription;

            return probeComputedQuantityItem;
        }

        /// <summary>
        /// Shows only the first device/channel pair and appends ", ..." when there are more:
        /// devices [A, B] with channels [1, 2] give "A &lt;Channel&gt; 1, ...". Empty lists give an
        /// empty string, and lists of different length throw ArgumentException.
        /// </summary>
        private static string GetOutputChannelName(IList<string> associatedDevices, IList<string> associatedChannels)
        {
            if (associatedDevices.Count != associatedChannels.Count)
            {
                throw new ArgumentException("Same count of associatedDevices and associatedChannels expected.");
            }

            var sb = new StringBuilder();

            if (associatedDevices.Count > 0)
            {
                sb.Append($"{associatedDevices[0]} {Strings.Channel} {associatedChannels[0]}");
            }

            if (associatedDevices.Count > 1)
            {
                sb.Append(", ...");
            }

            return sb.ToString();
        }

        public string OutputChannelName { get; }

        public bool TareAtStart
        {
            get => _tareAtStart;
            private set
            {
                if (_tareAtStart == value)
                {
                    return;
                }

                _tareAtStart = value;

                OnPropertyChanged(nameof(TareAtStart));
            }
        }

        public bool IsAdminLoggedIn { get; }

        public bool IsReadOnly { get; }
        public bool IsThresholdSet { get; }


        public DelegateCommand ToggleTareValueCommand { get; }

        /// <summary>
        /// Value.Value is nullable; without a reading there is nothing to tare.
        /// </summary>
        private bool CanTareValue => IsAvailable && Value.Value.HasValue;

        public DelegateCommand ToggleTareAtStartCommand { get; }

        /// <summary>
        /// Tare-at-start can be changed only while the measurement is stopped and the value is
        /// available.
        /// </summary>
        private bool CanToggleTareAtStart => IsAvailable && IsMeasurementStopped;

        /// <summary>
        /// Brushes are refreshed after the flag is set, so the displayed colours follow the new
        /// availability.
        /// </summary>
        public void UpdateAvailability(bool isAvailable)
        {
            IsAvailable = isAvailable;
            UpdateBrushes();
        }

        private void OnToggleTareValue()
        {
            if (Value.Value == null)
            {
                return;
            }

            // When stopped, the tare is applied locally. An untared reading of 5.0 shows 0.0 and
            // stores a tare of 5.0; toggling back shows 0.0 + 5.0 = 5.0 and resets the tare to
            // 0.0.
            if (IsMeasurementStopped)
            {
                var displayValue = IsTared ? Value.Value.Value + _tareValue : 0.0;
                _tareValue = IsTared ? 0.0 : Value.Value.Value;

                UpdateValue(new ComputedValueDto
                {
                    IsAveraged = IsAveraged,
                    IsTared = !IsTared,
                    IsTriggered = IsTriggered,
                    Value = displayValue
                });
            }
            else
            {
                // While running, the shown value is kept and only the tared flag flips; the tare
                // itself is toggled by the ToggleTareComputedValue request sent below.
                UpdateValue(new ComputedValueDto
                {
                    IsAveraged = IsAveraged,
                    IsTared = !IsTared,
                    IsTriggered = IsTriggered,
                    Value = Value.Value.Value
                });
            }

            // Runs after the local update so that UpdateTareConfig carries the new _tareValue; the
            // task is not awaited and is handed to WithLogger with Log.
            UpdateTareAsync().WithLogger(Log);
        }

        private void OnToggleTareAtStart()
        {
            TareAtStart = !TareAtStart;
            UpdateTareAsync().WithLogger(Log);
        }

        protected override async Task UnselectComputedValueAsync(ValueConfigDto dto)
        {
            // Probe and input origins send a deselection request for dto to the associated method.
            if (ValueOrigin == ComputedValueOriginDto.Probe || ValueOrigin == ComputedValueOriginDto.Input)
            {
                await _mediator.Send(new UpdateComputedValueSelection(_associatedMethodId, dto, false)).ConfigureAwait(true);
            }
            else if (ValueOrigin == ComputedValueOriginDto.Input)
            {
                await _mediator.Send(new RemoveUsedInputValue(_associatedMethodId, dto)).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Picks the request by IsMeasurementStopped. Stopped sends the full tare config (probe,
        /// value type, tare value, tare-at-start); running sends only a toggle for the probe's
        /// value type.
        /// </summary>
        private async Task UpdateTareAsync()
        {
            if (IsMeasurementStopped)
            {
                await _mediator.Send(new UpdateTareConfig(_associatedMethodId, ComputedQuantityItem.ProbeName, ComputedQuantityItem.QuantityItem.ValueType, _tareValue, TareAtStart)).ConfigureAwait(true);
            }
            else
            {
                await _mediator.Send(new ToggleTareComputedValue(_associatedMethodId, ComputedQuantityItem.ProbeName, ComputedQuantityItem.QuantityItem.ValueType)).ConfigureAwait(true);
            }
        }
    }
}
