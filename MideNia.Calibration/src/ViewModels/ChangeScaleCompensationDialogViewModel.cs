/*
 * Backs a dialog that works out a new scale compensation factor from a reference length and the
 * length shown for it, or resets the factor to 1. ScaleCompensationFactor is not stored but
 * recomputed on each read, so every setter that feeds it also raises a change for it. OnClosing
 * checks the input only when a compose is confirmed, and it keeps the dialog open while the
 * indicated length is not positive.
 */
using MideNia.Calibration.Resources;
using System;
using System.ComponentModel;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Calibration.ViewModels
{
    public class ChangeScaleCompensationDialogViewModel : ICustomDialogViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// This is the factor in use when the dialog opens. The new factor scales it rather than
        /// replacing it.
        /// </summary>
        private readonly double _originalScaleCompensationFactor;
        private decimal _referenceLength;
        private decimal _indicatedLength;
        private bool _isIndicatedLengthInvalid;
        private bool _resetInsteadOfCompose = false;
        private bool _showCustomCloseButton;
        private string _customCloseButtonText;
        private IDialogHost _dialogHost;

        public event PropertyChangedEventHandler PropertyChanged;

        public string UnitName { get; }

        public double ScaleCompensationFactor
        {
            get
            {
                // A reset ignores both lengths and means no compensation.
                if (ResetInsteadOfCompose)
                {
                    return 1.0;
                }
                else
                {
                    // Example: original 1.0, reference 100, indicated 98 gives 1.0 × 100/98 ≈
                    // 1.0204. The decimals are turned into doubles first, so an indicated length
                    // of 0 gives Infinity, or NaN when the reference is also 0, instead of
                    // throwing.
                    return _originalScaleCompensationFactor * ((double)ReferenceLength / (double)IndicatedLength);
                }
            }
        }

        public decimal ReferenceLength
        {
            get => _referenceLength;
            set
            {
                if (decimal.Equals(_referenceLength, value)) return;
                _referenceLength = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScaleCompensationFactor)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReferenceLength)));
            }
        }

        public decimal IndicatedLength
        {
            get => _indicatedLength;
            set
            {
                if (decimal.Equals(_indicatedLength, value)) return;
                _indicatedLength = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScaleCompensationFactor)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IndicatedLength)));
            }
        }

        public bool IsIndicatedLengthInvalid
        {
            get => _isIndicatedLengthInvalid;
            set
            {
                if (_isIndicatedLengthInvalid == value) return;
                _isIndicatedLengthInvalid = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsIndicatedLengthInvalid)));
            }
        }

        public bool ResetInsteadOfCompose
        {
            get => _resetInsteadOfCompose;
            set
            {
                if (_resetInsteadOfCompose == value) return;
                _resetInsteadOfCompose = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScaleCompensationFactor)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ResetInsteadOfCompose)));
            }
        }

        public ChangeScaleCompensationDialogViewModel(double originalScaleCompensationFactor, string unitName)
        {
            _originalScaleCompensationFactor = originalScaleCompensationFactor;
            UnitName = unitName;
            // Both lengths start equal, so the ratio is 1 and the dialog first shows the original
            // factor unchanged.
            ReferenceLength = 100;
            IndicatedLength = 100;
        }

        /// <summary>
        /// This is implemented explicitly, so it can only be reached through
        /// ICustomDialogViewModel. nameof still yields the plain member name for the change event.
        /// </summary>
        bool ICustomDialogViewModel.ShowCustomCloseButton
        {
            get => _showCustomCloseButton;
            set
            {
                if (_showCustomCloseButton == value) return;
                _showCustomCloseButton = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ICustomDialogViewModel.ShowCustomCloseButton)));
            }
        }

        string ICustomDialogViewModel.CustomCloseButtonText
        {
            get => _customCloseButtonText;
            set
            {
                if (string.Equals(_customCloseButtonText, value, StringComparison.Ordinal)) return;
                _customCloseButtonText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ICustomDialogViewModel.CustomCloseButtonText)));
            }
        }

        public IDialogHost DialogHost
        {
            get => _dialogHost;
            set
            {
                if (Equals(_dialogHost, value)) return;
                _dialogHost = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DialogHost)));
            }
        }

        public bool OnClosing(DialogResult result)
        {
            // Cancelling or resetting does not use the lengths, so neither is checked.
            if (result.IsNegative() || ResetInsteadOfCompose)
            {
                return true;
            }

            // The flag is recomputed on each confirm attempt, so a corrected value clears it on
            // the next try. The reference length is not checked here.
            IsIndicatedLengthInvalid = IndicatedLength <= 0;
            return !IsIndicatedLengthInvalid;
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
