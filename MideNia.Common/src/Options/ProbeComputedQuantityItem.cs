/*
 * Pairs a probe name with a computed quantity and adds user-editable settings for it: an averaging
 * time, a threshold value and condition, and an optional custom description. Display strings are
 * rebuilt on each read from the description (or the probe name when none is set) plus the
 * quantity's prefix, value name and unit. For that reason, setters notify those derived names as
 * well as their own. A Prism DelegateCommand resets the threshold pair to zero and the default
 * condition.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Resources;
using Prism.Commands;

namespace MideNia.Common.Options
{
    public class ProbeComputedQuantityItem : INotifyPropertyChanged
    {
        public ProbeComputedQuantityItem(string probeName, ComputedQuantityItem quantityItem)
        {
            // A null, empty or whitespace-only name throws ArgumentException, and a null quantity
            // throws ArgumentNullException.
            if (string.IsNullOrWhiteSpace(probeName))
            {
                throw new ArgumentException(Strings.ValueNullOrWhitespace, nameof(probeName));
            }
            ProbeName = probeName;
            QuantityItem = quantityItem ?? throw new ArgumentNullException(nameof(quantityItem));
            ClearThresholdConfigCommand = new DelegateCommand(ClearThresholdConfig);
        }

        public string ProbeName { get; }

        public ComputedQuantityItem QuantityItem { get; }

        /// <summary>
        /// For example, probe P1 with prefix Mean, value Speed and unit m/s reads "P1 - Mean Speed
        /// [m/s]", and a custom description takes the place of P1.
        /// </summary>
        public string DescriptionProbeValueUnit =>
            DisplayName + " - " + QuantityItem.NamePrefix + " " + QuantityItem.ValueName + " [" + QuantityItem.UnitName + "]";

        public string DescriptionProbeValue =>
            DisplayName + " - " + QuantityItem.NamePrefix + " " + QuantityItem.ValueName;

        /// <summary>
        /// Zero or negative averaging yields an empty string, and a positive value is formatted
        /// through the AveragingFormat resource.
        /// </summary>
        public string AveragingString =>
            AveragingSec > decimal.Zero ? string.Format(Strings.AveragingFormat, AveragingSec) : string.Empty;

        public decimal AveragingSec
        {
            get => _averagingSec;
            set
            {
                if (decimal.Equals(_averagingSec, value))
                {
                    return;
                }
                _averagingSec = value;
                OnPropertyChanged(nameof(AveragingString));
                OnPropertyChanged(nameof(AveragingSec));
            }
        }
        private decimal _averagingSec;

        public decimal ThresholdValue
        {
            get => _thresholdValue;
            // This setter and the ThresholdCondition setter raise PropertyChanged on every
            // assignment, even of the same value.
            set
            {
                _thresholdValue = value;
                OnPropertyChanged(nameof(ThresholdValue));
            }
        }
        private decimal _thresholdValue;

        public ThresholdConditionTypeDto ThresholdCondition
        {
            get => _thresholdCondition;
            set
            {
                _thresholdCondition = value;
                OnPropertyChanged(nameof(ThresholdCondition));
            }
        }
        private ThresholdConditionTypeDto _thresholdCondition;

        public string CustomDescription
        {
            get => _customDescription;
            set
            {
                if (string.Equals(_customDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                // Empty or whitespace-only text is stored as null, so DisplayName falls back to
                // the probe name. The ordinal check above compares the raw input, so an empty
                // string assigned over null still raises all four events.
                _customDescription = !string.IsNullOrWhiteSpace(value) ? value : null;
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(DescriptionProbeValueUnit));
                OnPropertyChanged(nameof(DescriptionProbeValue));
                OnPropertyChanged(nameof(CustomDescription));
            }
        }
        private string _customDescription;

        private string DisplayName => CustomDescription ?? ProbeName;

        public ICommand ClearThresholdConfigCommand { get; }
        /// <summary>
        /// Runs from ClearThresholdConfigCommand. It assigns through the setters, so both threshold
        /// properties raise PropertyChanged.
        /// </summary>
        private void ClearThresholdConfig()
        {
            ThresholdValue = decimal.Zero;
            ThresholdCondition = default;
        }

        public override string ToString() => DescriptionProbeValueUnit;

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion
    }
}
