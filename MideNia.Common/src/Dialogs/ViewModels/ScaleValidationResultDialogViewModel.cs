/*
 * Presents the outcome of a scale validation as fixed text: the relative error and the two class
 * ratings are turned into display strings once in the constructor, alongside a caller-supplied
 * message. Only the dialog-host properties change later and raise notifications, and OnClosing
 * accepts every result.
 */
using System.ComponentModel;
using Privenex.Application.Requests.Calibration.Dtos;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs.ViewModels
{
    public class ScaleValidationResultDialogViewModel : ICustomDialogViewModel, INotifyPropertyChanged
    {
        public ScaleValidationResultDialogViewModel(ScaleValidationResultDto validationResult, string messageText)
        {
            // N2 formats with two decimals and group separators in the current culture, e.g.
            // 1234.567 becomes 1,234.57 under an English culture.
            RelativeError = validationResult.RelativeError.ToString("N2");
            // Both class ratings are converted with GetDescription, so the dialog shows that text
            // rather than the raw value.
            Iso9513Class = validationResult.Iso9513Class.GetDescription();
            AstmE8310AClass = validationResult.AstmE8310AClass.GetDescription();
            MessageText = messageText;
        }

        private bool _showCustomCloseButton;
        private string _customCloseButtonText;
        private IDialogHost _dialogHost;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ShowCustomCloseButton
        {
            get => _showCustomCloseButton;
            set
            {
                if (_showCustomCloseButton == value)
                {
                    return;
                }

                _showCustomCloseButton = value;
                OnPropertyChanged(nameof(ShowCustomCloseButton));
            }
        }

        public string CustomCloseButtonText
        {
            get => _customCloseButtonText;
            set
            {
                if (string.Equals(_customCloseButtonText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _customCloseButtonText = value;
                OnPropertyChanged(nameof(CustomCloseButtonText));
            }
        }

        public IDialogHost DialogHost
        {
            get => _dialogHost;
            set
            {
                if (System.Object.Equals(_dialogHost, value))
                {
                    return;
                }

                _dialogHost = value;
                OnPropertyChanged(nameof(DialogHost));
            }
        }

        /// <summary>
        /// Get-only and set once in the constructor, so these never raise PropertyChanged.
        /// </summary>
        public string RelativeError { get; }
        public string Iso9513Class { get; }
        public string AstmE8310AClass { get; }
        public string MessageText { get; }

        public bool OnClosing(DialogResult result)
        {
            // Informational dialog: any result closes it.
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
