/*
 * Backs a dialog that merges a fixed first calibration with a second one the user picks, under a
 * new name. OnClosing runs all checks when the dialog is confirmed, joins every failure into one
 * multi-line ErrorMessage, and keeps the dialog open while that message is non-empty. Editing
 * either ID clears the message until the next attempt. HasError is derived from ErrorMessage, so
 * its setter raises a change for both.
 */
using MideNia.Calibration.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Calibration.ViewModels
{
    public class MergeCalibrationsDialogViewModel : ICustomDialogViewModel, INotifyPropertyChanged
    {
        private string _secondCalibrationId;
        private string _mergedCalibrationId;
        private string _errorMessage;
        private bool _showCustomCloseButton;
        private string _customCloseButtonText;
        private IDialogHost _dialogHost;

        public MergeCalibrationsDialogViewModel(string firstCalibrationId, 
                                                HashSet<string> availableCalibrations)
        {
            FirstCalibrationId = firstCalibrationId;
            // The set is stored as given, not copied, and is read only by the uniqueness check in
            // OnClosing.
            AvailableCalibrations = availableCalibrations;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public HashSet<string> AvailableCalibrations { get; }

        public string FirstCalibrationId { get; }

        public string SecondCalibrationId
        {
            get => _secondCalibrationId;
            set
            {
                if (string.Equals(_secondCalibrationId, value, StringComparison.Ordinal)) return;
                _secondCalibrationId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SecondCalibrationId)));
                // The error is cleared after the ID changes, so a stale message never stays next
                // to edited input.
                ErrorMessage = null;
            }
        }

        public string MergedCalibrationId
        {
            get => _mergedCalibrationId;
            set
            {
                if (string.Equals(_mergedCalibrationId, value, StringComparison.Ordinal)) return;
                _mergedCalibrationId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MergedCalibrationId)));
                ErrorMessage = null;
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            // Only OnClosing and the two ID setters change the message.
            private set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal)) return;
                _errorMessage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasError)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ErrorMessage)));
            }
        }

        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        public bool OnClosing(DialogResult result)
        {
            // Cancelling closes without any checks.
            if (result.IsNegative()) return true;

            var sb = new StringBuilder();
            // The name checks are exclusive: an empty name reports only that it is missing.
            // Uniqueness is checked only for a non-empty name, for example the name equal to
            // FirstCalibrationId.
            if (string.IsNullOrEmpty(MergedCalibrationId))
            {
                sb.AppendLine(Strings.MergedCalibrationNameMissing);
            }
            else if (AvailableCalibrations.Contains(MergedCalibrationId) || MergedCalibrationId == FirstCalibrationId)
            {
                sb.AppendLine(Strings.MergedCalibrationNameMustBeUnique);
            }
            // Only null counts as no selection here, while the name check above uses
            // IsNullOrEmpty.
            if (SecondCalibrationId == null)
            {
                sb.AppendLine(Strings.CalibrationMustBeSelected);
            }
            // AppendLine leaves a trailing newline, which TrimEnd strips. With no failures the
            // result is the empty string, and HasError treats that as no error. A missing name
            // plus no selection gives two lines.
            ErrorMessage = sb.ToString().TrimEnd();
            return !HasError;
        }

        /// <summary>
        /// Unlike the scale dialog, these interface members are public and can be bound by their
        /// plain names.
        /// </summary>
        public bool ShowCustomCloseButton
        {
            get => _showCustomCloseButton;
            set
            {
                if (_showCustomCloseButton == value) return;
                _showCustomCloseButton = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowCustomCloseButton)));
            }
        }

        public string CustomCloseButtonText
        {
            get => _customCloseButtonText;
            set
            {
                if (string.Equals(_customCloseButtonText, value, StringComparison.Ordinal)) return;
                _customCloseButtonText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CustomCloseButtonText)));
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

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
