/*
 * Backs the dialog that asks for a new camera model name; CameraModelWizardNavigator passes in the
 * names already in the repository. Validation runs only when the dialog closes affirmatively,
 * after the name has been trimmed, and its message is kept in Error.
 */
using MideNia.Calibration.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using RequestsStrings = Privenex.Application.Requests.Resources.Strings;

namespace MideNia.Calibration.ViewModels
{
    public class CreateNewCameraModelNameDialogViewModel : ICustomDialogViewModel, INotifyPropertyChanged
    {
        private readonly IReadOnlyList<string> _existingNames;

        public CreateNewCameraModelNameDialogViewModel(IReadOnlyList<string> existingNames)
        {
            _existingNames = existingNames;
        }

        public string CameraModelName
        {
            get;
            set // Validation is performed upon OK
            {
                if (string.Equals(CameraModelName, value, StringComparison.Ordinal))
                {
                    return;
                }

                field = value;
            }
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
        /// Any non-affirmative result returns true at once. Otherwise the result depends on
        /// Validate returning null.
        /// </summary>
        public bool OnClosing(DialogResult result)
        {
            if (!result.IsAffirmative())
            {
                return true;
            }

            CameraModelName = CameraModelName.Trim();
            Error = Validate();
            return Error == null;
        }

        /// <summary>
        /// Checks for an empty name first, then for a case-insensitive match against existing
        /// names. So " Model " is trimmed to "Model" and rejected if "model" already exists. The
        /// duplicate message comes from the Requests resource set; the missing-name message comes
        /// from this assembly's resources.
        /// </summary>
        private string? Validate()
        {
            if (string.IsNullOrEmpty(CameraModelName))
            {
                return Strings.CameraModelNameMissing;
            }

            if (_existingNames.Contains(CameraModelName, StringComparer.OrdinalIgnoreCase))
            {
                return RequestsStrings.CameraModel_NameAlreadyExists;
            }

            return null;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
