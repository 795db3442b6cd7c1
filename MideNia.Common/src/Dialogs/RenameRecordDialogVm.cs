/*
 * Validates a new record name when the rename dialog closes. The name starts as the original.
 * OnClosing lets Custom, negative and unchanged results through. Otherwise it collects messages
 * for a blank name and for a name already in the set, joins them with newlines into
 * ValidationErrors, and allows the close only when there are none. HasErrors follows
 * ValidationErrors and is notified with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MideNia.Common.Resources;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs
{
    public class RenameRecordDialogVm : ICustomDialogViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Names already in use. The caller's set is held by reference, so later changes to it
        /// affect validation, and its comparer decides matches.
        /// </summary>
        private readonly HashSet<string> _availableRecordNames;
        /// <summary>
        /// Lets an unchanged name close without checks, even though it is usually in the
        /// taken-names set.
        /// </summary>
        private readonly string _originalName;

        private string _recordName;
        private string _validationErrors;
        private bool _showCustomCloseButton;
        private string _customCloseButtonText;

        public RenameRecordDialogVm(string recordName, HashSet<string> availableRecordNames)
        {
            this._availableRecordNames = availableRecordNames;
            this._originalName = recordName;
            this.RecordName = recordName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string RecordName
        {
            get => this._recordName;
            set
            {
                if (string.Equals(this._recordName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._recordName = value;
                this.OnPropertyChanged();
            }
        }

        public bool HasErrors => !string.IsNullOrEmpty(this.ValidationErrors);

        public string ValidationErrors
        {
            get => this._validationErrors;
            private set
            {
                if (string.Equals(this._validationErrors, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._validationErrors = value;
                // HasErrors is derived from ValidationErrors, so it is re-notified on every
                // change.
                this.OnPropertyChanged(nameof(this.HasErrors));
                this.OnPropertyChanged();
            }
        }

        public bool ShowCustomCloseButton
        {
            get => this._showCustomCloseButton;
            set
            {
                if (this._showCustomCloseButton == value)
                {
                    return;
                }

                this._showCustomCloseButton = value;
                this.OnPropertyChanged();
            }
        }

        public string CustomCloseButtonText
        {
            get => this._customCloseButtonText;
            set
            {
                if (string.Equals(this._customCloseButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._customCloseButtonText = value;
                this.OnPropertyChanged();
            }
        }

        public bool OnClosing(DialogResult result)
        {
            // The unchanged check uses ordinal ==, so "Run 1" kept as "Run 1" closes, while "run
            // 1" is validated.
            if ((result == DialogResult.Custom) || result.IsNegative() || this._originalName == this.RecordName)
            {
                return true;
            }

            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(this.RecordName))
            {
                errors.Add(Strings.RenameRecordEmpty);
            }

            // Both messages can appear together, for example when a blank name is also in the set.
            if (this._availableRecordNames.Contains(this.RecordName))
            {
                errors.Add(Strings.RenameRecordExists);
            }

            // An empty list joins to an empty string, which clears errors from an earlier attempt
            // and makes HasErrors false.
            this.ValidationErrors = string.Join(Environment.NewLine, errors);

            // Only accept result if there are no errors, like empty name or already existing record name.
            return !this.HasErrors;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
