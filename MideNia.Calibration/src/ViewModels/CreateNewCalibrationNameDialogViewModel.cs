/*
 * Backs the dialog that asks for a new calibration name and a length unit. Input is bound freely
 * and is only checked when the dialog closes with an affirmative result. At that point the name is
 * trimmed, and the message of the first failing rule is stored in Error.
 */
using MideNia.Calibration.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Calibration.ViewModels
{
    public class CreateNewCalibrationNameDialogViewModel : ICustomDialogViewModel, INotifyPropertyChanged
    {
        private readonly IReadOnlyList<string> _existingNames;

        public CreateNewCalibrationNameDialogViewModel(IReadOnlyList<string> existingNames)
        {
            _existingNames = existingNames;
        }

        public string CalibrationName
        {
            get;
            set // Validation is performed upon OK
            {
                // The ordinal comparison treats a change of letter case as a different value, so
                // it still replaces the stored name.
                if (string.Equals(CalibrationName, value, StringComparison.Ordinal))
                {
                    return;
                }

                field = value;
            }
        } = String.Empty;

        public string UnitName
        {
            get;
            set;
        } = String.Empty;

        public string? Error
        {
            get;
            private set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }
                field = value;
            }
        }

        bool ICustomDialogViewModel.ShowCustomCloseButton { get; set; } = false;
        string? ICustomDialogViewModel.CustomCloseButtonText { get; set; } = null;
        public IDialogHost? DialogHost { get; set; }

        /// <summary>
        /// Any non-affirmative result returns true without validation. On an affirmative result it
        /// returns true only when Validate found no error.
        /// </summary>
        public bool OnClosing(DialogResult result)
        {
            if (!result.IsAffirmative())
            {
                return true;
            }

            CalibrationName = CalibrationName.Trim();
            Error = Validate();
            return Error == null;
        }

        /// <summary>
        /// Rules are checked in order: empty name, name already present ignoring case ("Cal1"
        /// clashes with an existing "cal1"), then a blank unit. The first failure wins, and null
        /// means valid. Because OnClosing trims first, a name made only of spaces reaches this
        /// check as empty.
        /// </summary>
        private string? Validate()
        {
            if (string.IsNullOrEmpty(CalibrationName))
            {
                return Strings.CalibrationNameMissing;
            }

            if (_existingNames.Contains(CalibrationName, StringComparer.OrdinalIgnoreCase))
            {
                return Strings.CalibrationNameAlreadyExists;
            }

            if (string.IsNullOrWhiteSpace(UnitName))
            {
                return Strings.LengthUnitMissing;
            }

            return null;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
