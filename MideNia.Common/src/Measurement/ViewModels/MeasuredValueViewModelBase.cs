/*
 * Presents one computed measurement value for display. It formats the number to a fixed count of
 * decimals, exposes the value's flags, and picks the text and background brushes. UpdateValue is
 * where new values arrive: it stores the value and recomputes the brushes. The unselect command
 * builds a ValueConfigDto from the quantity item and hands it to the derived class, and is enabled
 * only while measurement is stopped. A second command copies the displayed text to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Options;
using MideNia.Common.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using JetBrains.Annotations;
using Prism.Commands;
using Utils.Logger;
using Colors = MideNia.Common.Resources.Colors;

namespace MideNia.Common.Measurement.ViewModels
{
    public abstract class MeasuredValueViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Sets the decimals used in ValueString; for example, 2 gives the format "F2", so 3.14159
        /// becomes "3.14".
        /// </summary>
        private readonly int _decimalPlaces;
        /// <summary>
        /// Starts as true, so the unselect command is enabled from construction until measurement
        /// is marked as running.
        /// </summary>
        private bool _isMeasurementStopped = true;
        private ComputedValueDto _value;
        private bool _isAvailable;
        private Brush _foregroundBrush;
        private Brush _backgroundBrush;

        protected static readonly ILogger Log = LogManager.GetLogger(typeof(MeasuredValueViewModelBase));

        protected MeasuredValueViewModelBase(ProbeComputedQuantityItem item, ComputedValueOriginDto valueOrigin,
            bool isAvailable,
            Color graphColor, int decimalPlaces)
        {
            // The item is required because Name, Unit, AveragingString and the unselect command
            // all read from it.
            ComputedQuantityItem = item ?? throw new ArgumentNullException(nameof(item));
            _decimalPlaces = decimalPlaces;
            GraphColor = new SolidColorBrush(graphColor);
            ValueOrigin = valueOrigin;
            IsAvailable = isAvailable;

            // Sets the initial brushes. The IsAvailable setter does not recompute them, so after
            // changing availability a derived class must call UpdateBrushes or UpdateValue.
            UpdateBrushes();

            // ObservesProperty re-evaluates CanExecute whenever IsMeasurementStopped raises
            // PropertyChanged, so the command enables and disables itself as measurement stops and
            // starts.
            UnselectComputedValueCommand = new DelegateCommand(
                    () => OnUnselectComputedValueAsync().WithLogger(Log), CanUnselectValue)
                .ObservesProperty(() => IsMeasurementStopped);

            CopyValueToClipboardCommand = new DelegateCommand(() =>
                {
                    // A failed copy is only logged, so the command never throws because of the
                    // clipboard.
                    var success = ClipboardHelper.SetTextSafe(ValueString);
                    if (!success)
                    {
                        Log.Error("Failed to copy the text to the Clipboard.");
                    }
                }
            );
        }

        protected ProbeComputedQuantityItem ComputedQuantityItem { get; }

        protected ComputedValueDto Value
        {
            get => _value;
            private set
            {
                // An equal value returns early under the DTO's default equality, so no
                // notifications fire.
                if (EqualityComparer<ComputedValueDto>.Default.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                OnPropertyChanged(nameof(ValueString));
                OnPropertyChanged(nameof(ErrorMessage));
                OnPropertyChanged(nameof(IsAveraged));
                OnPropertyChanged(nameof(IsTared));
                OnPropertyChanged(nameof(IsTriggered));
                OnPropertyChanged(nameof(IsErrored));
                OnPropertyChanged(nameof(Value));
            }
        }

        public bool IsMeasurementStopped
        {
            get => _isMeasurementStopped;
            set
            {
                if (_isMeasurementStopped == value)
                {
                    return;
                }

                _isMeasurementStopped = value;
                OnPropertyChanged();
            }
        }

        public string Name => ComputedQuantityItem.DescriptionProbeValue;

        public string Unit => ComputedQuantityItem.QuantityItem.UnitName;

        public string AveragingString => ComputedQuantityItem.AveragingString;

        /// <summary>
        /// A null number shows "-". Otherwise the number is formatted in the current culture; for
        /// example, 12.345 with one decimal gives "12.3".
        /// </summary>
        public string ValueString => Value.Value?.ToString("F" + _decimalPlaces) ?? "-";

        public string ErrorMessage => Value.ErrorMessage;

        public bool IsAveraged => Value.IsAveraged;

        public bool IsTared => Value.IsTared;

        public bool IsTriggered => Value.IsTriggered;

        public bool IsErrored => Value.IsErrored;

        public bool IsAvailable
        {
            get => _isAvailable;
            protected set
            {
                if (_isAvailable == value)
                {
                    return;
                }

                _isAvailable = value;
                OnPropertyChanged(nameof(IsAvailableInput));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is true only for available values whose origin is Input. The IsAvailable setter
        /// raises its change as well, because it depends on IsAvailable.
        /// </summary>
        public bool IsAvailableInput => IsAvailable && ValueOrigin ==
            ComputedValueOriginDto.Input;

        public ComputedValueOriginDto ValueOrigin { get; }

        public Brush ForegroundBrush
        {
            get => _foregroundBrush;
            private set
            {
                if (Equals(_foregroundBrush, value))
                {
                    return;
                }

                _foregroundBrush = value;
                OnPropertyChanged();
            }
        }

        public Brush BackgroundBrush
        {
            get => _backgroundBrush;
            private set
            {
                if (Equals(_backgroundBrush, value))
                {
                    return;
                }

                _backgroundBrush = value;
                OnPropertyChanged();
            }
        }

        public Brush GraphColor { get; }

        public DelegateCommand UnselectComputedValueCommand { get; }
        public DelegateCommand CopyValueToClipboardCommand { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The Value setter raises these notifications only when the value differs. The repeated
        /// calls here fire even when an equal value arrives, so bindings refresh anyway.
        /// </summary>
        public void UpdateValue(ComputedValueDto value)
        {
            Value = value;
            UpdateBrushes();

            OnPropertyChanged(nameof(ValueString));
            OnPropertyChanged(nameof(IsAveraged));
            OnPropertyChanged(nameof(IsTriggered));
            OnPropertyChanged(nameof(IsErrored));
            OnPropertyChanged(nameof(ErrorMessage));
        }

        /// <summary>
        /// The first matching case wins: unavailable, then triggered or errored, then Input origin,
        /// then the light default. For example, an available, errored Input value gets the error
        /// background, not the dark Input one.
        /// </summary>
        protected void UpdateBrushes()
        {
            if (!IsAvailable)
            {
                ForegroundBrush = Colors.PrimaryHueLightForegroundBrush;
                BackgroundBrush = Colors.MaterialDesignBodyLight;
                return;
            }

            if (Value.IsTriggered || Value.IsErrored)
            {
                ForegroundBrush = Colors.MaterialDesignBody;
                BackgroundBrush = Colors.ValidationErrorBrush;
                return;
            }

            if (ValueOrigin == ComputedValueOriginDto.Input)
            {
                ForegroundBrush = Colors.PrimaryHueDarkForegroundBrush;
                BackgroundBrush = Colors.PrimaryHueDarkBrush;
                return;
            }

            ForegroundBrush = Colors.PrimaryHueLightForegroundBrush;
            BackgroundBrush = Colors.PrimaryHueLightBrush;
        }

        private async Task OnUnselectComputedValueAsync()
        {
            // The value to unselect is identified by its value type and the probe name.
            var dto = new ValueConfigDto
            {
                ComputedValueType = ComputedQuantityItem.QuantityItem.ValueType,
                ProbeId = ComputedQuantityItem.ProbeName
            };
            // ConfigureAwait(true) resumes on the captured synchronization context.
            await UnselectComputedValueAsync(dto)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Derived classes may override this, but the command re-checks it only when
        /// IsMeasurementStopped changes.
        /// </summary>
        protected virtual bool CanUnselectValue() => IsMeasurementStopped;

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected abstract Task UnselectComputedValueAsync(ValueConfigDto dto);
    }
}
