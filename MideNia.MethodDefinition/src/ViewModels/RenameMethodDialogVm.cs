using MideNia.MethodDefinition.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.MethodDefinition.ViewModels;

/// <summary>
/// Provides a dialog-specific view-model ensuring validation of the new method name before creating or renaming a method.
/// Uses Utils.Wpf.Ui system Dialogs.
/// </summary>
public class RenameMethodDialogVm : ICustomDialogViewModel, INotifyPropertyChanged
{
    /// <summary>
    /// Compared ignoring case in OnClosing, so "Test" and "TEST" count as the same name.
    /// </summary>
    readonly IReadOnlyList<string> _availableMethodNames;
    /// <summary>
    /// Null skips the calibration-name check entirely.
    /// </summary>
    readonly IReadOnlyList<string>? _availableCalibrationNames;
    /// <summary>
    /// Fixed at construction so OnClosing can accept an unchanged name even while it is also in the
    /// existing-names list.
    /// </summary>
    readonly string _originalName;
    bool _showCustomCloseButton;
    string? _customCloseButtonText;
    IDialogHost? _dialogHost;

    /// <summary>
    /// Initializes a new instance of the <see cref="RenameMethodDialogVm"/> class.
    /// </summary>
    /// <param name="methodName">The initial proposed method name.</param>
    /// <param name="availableMethodNames">Names that are already in use.</param>
    /// <param name="availableCalibrationNames">Calibration file names that should not be reused as method names.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="availableMethodNames" /> is null.</exception>
    public RenameMethodDialogVm(string methodName, IReadOnlyList<string> availableMethodNames, IReadOnlyList<string>? availableCalibrationNames)
    {
        _availableMethodNames = availableMethodNames ?? throw new ArgumentNullException(nameof(availableMethodNames));
        _availableCalibrationNames = availableCalibrationNames;
        _originalName = methodName;

        MethodName = methodName;
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Gets or sets the proposed method name.
    /// </summary>
    public string MethodName
    {
        get;
        set
        {
            // Ordinal comparison here means changing only the case still raises PropertyChanged,
            // even though validation ignores case.
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;

            field = value;
            OnPropertyChanged(nameof(MethodName));
        }
    }

    /// <summary>
    /// Gets a value indicating whether the current state contains validation errors.
    /// </summary>
    public bool HasErrors => !string.IsNullOrEmpty(ValidationErrors);

    /// <summary>
    /// Gets or sets the current validation error summary.
    /// </summary>
    public string? ValidationErrors
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;

            field = value;
            // HasErrors is derived from this value, so both notifications are raised for bindings
            // on either property.
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(ValidationErrors));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the custom close button is visible.
    /// </summary>
    bool ICustomDialogViewModel.ShowCustomCloseButton
    {
        get => _showCustomCloseButton;
        set
        {
            if (_showCustomCloseButton == value)
                return;

            _showCustomCloseButton = value;
            OnPropertyChanged(nameof(ICustomDialogViewModel.ShowCustomCloseButton));
        }
    }

    /// <summary>
    /// Gets or sets the optional text displayed in close-button.
    /// </summary>
    string? ICustomDialogViewModel.CustomCloseButtonText
    {
        get => _customCloseButtonText;
        set
        {
            if (string.Equals(_customCloseButtonText, value, StringComparison.Ordinal))
                return;

            _customCloseButtonText = value;
            OnPropertyChanged(nameof(ICustomDialogViewModel.CustomCloseButtonText));
        }
    }

    /// <summary>
    /// Gets or sets the dialog host that owns the dialog.
    /// </summary>
    public IDialogHost? DialogHost
    {
        get => _dialogHost;
        set
        {
            if (Equals(_dialogHost, value))
                return;

            _dialogHost = value;
            OnPropertyChanged(nameof(DialogHost));
        }
    }

    /// <summary>
    /// Validates the requested method name before accepting dialog result.
    /// Returns true when <paramref name="result"/> is not affirmative, when
    /// <see cref="MethodName"/> equals the current method name (ignoring
    /// case), or when <see cref="MethodName"/> is valid. Otherwise records
    /// a validation error, blocking close and displaying the error message.
    /// </summary>
    public bool OnClosing(DialogResult result)
    {
        // Closing without affirmation, or keeping the original name (e.g. "abc" to "ABC"), needs
        // no validation.
        if (result.IsNegative()
            || string.Equals(_originalName, MethodName, StringComparison.OrdinalIgnoreCase))
            return true;

        // All errors are collected rather than stopping at the first; a blank name can also match
        // a blank entry in the lists and add a second message.
        var errors = new List<string>();
        // Check that new method name is not null or empty
        if (string.IsNullOrEmpty(MethodName) || string.IsNullOrWhiteSpace(MethodName))
            errors.Add(Strings.RenameMethodEmpty);

        // Check that new method name is not used by other methods
        if (_availableMethodNames.Contains(MethodName, StringComparer.OrdinalIgnoreCase))
            errors.Add(Strings.MethodNameExistsExclamation);

        if (_availableCalibrationNames != null && _availableCalibrationNames.Contains(MethodName, StringComparer.OrdinalIgnoreCase))
            errors.Add(Strings.CalibrationNameExists);

        // An empty list joins to an empty string, which clears earlier errors and makes HasErrors
        // false.
        ValidationErrors = string.Join(Environment.NewLine, errors);

        // Returning false keeps the dialog open with the joined messages shown.
        return !HasErrors;
    }

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
