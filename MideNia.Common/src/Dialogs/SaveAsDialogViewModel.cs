/*
 * Holds the name typed into a save-as dialog and checks it when the dialog tries to close. A
 * negative result clears both error flags and lets the dialog close. Any other result sets
 * IsEmptyName and IsExistingName from the current name and the existing names, and closing
 * proceeds only when both are false. Every setter raises PropertyChanged only on a real change, so
 * the view hears about an error flag just when it flips.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs
{
    public class SaveAsDialogViewModel : ISaveAsDialogViewModel, INotifyPropertyChanged
    {
        private string fileName;
        /// <summary>
        /// Starts as an empty array so the Contains check in OnClosing works before any list is
        /// assigned.
        /// </summary>
        private string[] existingFileNames = Array.Empty<string>();
        private bool isEmptyName;
        private bool isExistingName;
        private bool showCustomCloseButton;
        private string customCloseButtonText;

        public string FileName
        {
            get => fileName;
            set
            {
                if (string.Equals(fileName, value, StringComparison.Ordinal))
                    return;
                fileName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FileName)));
            }
        }

        public string[] ExistingFileNames
        {
            get => existingFileNames;
            set
            {
                // Reference comparison: a new array with the same names still notifies, while
                // changing items inside the current array does not.
                if (Equals(existingFileNames, value))
                    return;
                existingFileNames = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExistingFileNames)));
            }
        }

        public bool IsEmptyName
        {
            get => isEmptyName;
            set
            {
                if (isEmptyName == value)
                    return;
                isEmptyName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEmptyName)));
            }
        }

        public bool IsExistingName
        {
            get => isExistingName;
            set
            {
                if (isExistingName == value)
                    return;
                isExistingName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExistingName)));
            }
        }

        bool ICustomDialogViewModel.ShowCustomCloseButton
        {
            get => showCustomCloseButton;
            set
            {
                if (showCustomCloseButton == value)
                    return;
                showCustomCloseButton = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ICustomDialogViewModel.ShowCustomCloseButton)));
            }
        }

        string ICustomDialogViewModel.CustomCloseButtonText
        {
            get => customCloseButtonText;
            set
            {
                if (string.Equals(customCloseButtonText, value, StringComparison.Ordinal))
                    return;
                customCloseButtonText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ICustomDialogViewModel.CustomCloseButtonText)));
            }
        }

        public bool OnClosing(DialogResult result)
        {
            // Negative results skip validation and clear flags left from an earlier refused close.
            if (result.IsNegative())
            {
                IsEmptyName = false;
                IsExistingName = false;
                return true;
            }

            // IsNullOrWhiteSpace alone covers both cases; e.g. "" and "   " both set IsEmptyName.
            IsEmptyName = string.IsNullOrEmpty(FileName) || string.IsNullOrWhiteSpace(FileName);
            // Invariant, case-insensitive whole-string match, so "Report" matches "report"; if
            // ExistingFileNames was set to null, Contains throws ArgumentNullException.
            IsExistingName = ExistingFileNames.Contains(FileName, StringComparer.InvariantCultureIgnoreCase);
            // Both checks always run before this, so both flags can be true together and the view
            // can show each message.
            return !IsEmptyName && !IsExistingName;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
