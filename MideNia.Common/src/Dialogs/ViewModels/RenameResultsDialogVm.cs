/*
 * Holds the state of a dialog that renames a set of results: the name being edited and the names
 * already in use. Validation happens only when the dialog is closing. OnClosing builds a list of
 * error texts and publishes it through ValidationErrors, and HasErrors, derived from that text,
 * decides whether the close goes ahead.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs.ViewModels
{
    public class RenameResultsDialogVm : ICustomDialogViewModel, INotifyPropertyChanged
    {
        private readonly IReadOnlyList<string> _availableResultsNames;
        /// <summary>
        /// Kept to detect an unchanged name, which closes without any checks.
        /// </summary>
        private readonly string _originalName;
        private string _title = Resources.Strings.RenameResults;
        private string _resultsName;
        private string _validationErrors;
        private bool _showCustomCloseButton;
        private string _customCloseButtonText;
        private IDialogHost _dialogHost;

        public RenameResultsDialogVm(string resultsName, IReadOnlyList<string> availableResultsNames)
        {
            _availableResultsNames = availableResultsNames;
            _originalName = resultsName;
            ResultsName = resultsName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string ResultsName
        {
            get => _resultsName;
            set
            {
                if (string.Equals(_resultsName, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _resultsName = value;
                OnPropertyChanged(nameof(ResultsName));
            }
        }

        /// <summary>
        /// True whenever the last checked OnClosing call produced at least one error text; it stays
        /// true until the next close attempt recomputes it.
        /// </summary>
        public bool HasErrors => !string.IsNullOrEmpty(ValidationErrors);

        public string ValidationErrors
        {
            get => _validationErrors;
            // Only OnClosing sets this; HasErrors is announced too because it is derived from this
            // text.
            private set
            {
                if (string.Equals(_validationErrors, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _validationErrors = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(ValidationErrors));
            }
        }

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

        public bool OnClosing(DialogResult result)
        {
            // Cancel-type results and an unchanged name (ordinal comparison) close at once, so the
            // original name is not rejected as already existing even if it appears in the list.
            if (result.IsNegative() || _originalName == ResultsName)
            {
                return true;
            }

            var errors = new List<string>();

            // Blank or whitespace-only names are refused.
            if (string.IsNullOrWhiteSpace(ResultsName))
            {
                errors.Add(Resources.Strings.RenameResultsEmpty);
            }

            // Existing names are matched ignoring case: with Run1 in the list, run1 is refused.
            if (_availableResultsNames.Contains(ResultsName, System.StringComparer.OrdinalIgnoreCase))
            {
                errors.Add(Resources.Strings.RenameResultsExists);
            }

            // Both errors can apply together and are joined one per line. With none, the text is
            // empty, HasErrors turns false and the dialog may close.
            ValidationErrors = string.Join(System.Environment.NewLine, errors);
            return !HasErrors;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
