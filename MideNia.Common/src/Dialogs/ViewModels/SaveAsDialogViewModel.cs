/*
 * Holds the file name typed in a save dialog, and OnClosing decides whether the dialog may close.
 * A cancel-type result clears both error flags and lets the dialog close. Any other result sets
 * IsEmptyName and IsExistingName from the current name and the list of taken names. Closing is
 * allowed only when both flags are false, so the view can show which check failed.
 */
using System;
using System.Linq;
using PropertyChanged;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs.ViewModels;

/// <summary>
///     View Model диалога ввода имени файла для сохранения файла.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class SaveAsDialogViewModel: ISaveAsDialogViewModel, ICustomDialogViewModel
{
    private string _fileName;
    /// <summary>
    /// Starts as an empty array so the check in OnClosing works when no names are supplied. A null
    /// assigned later would make Contains throw there.
    /// </summary>
    private string[] _existingFileNames = Array.Empty<string>();
    private bool _isEmptyName;
    private bool _isExistingName;
    private bool _showCustomCloseButton;
    private string _customCloseButtonText;
    private IDialogHost _dialogHost;

    /// <inheritdoc />
    public string FileName
    {
        get => _fileName;
        set
        {
            if (string.Equals(_fileName, value))
                return;

            _fileName = value;
        }
    }
    
    /// <inheritdoc />
    public string[] ExistingFileNames
    {
        get => _existingFileNames;
        set
        {
            // Arrays are compared by reference here, so a new array holding the same names still
            // replaces the old one.
            if (Equals(_existingFileNames, value)) 
                return;
            
            _existingFileNames = value;
        }
    }

    /// <inheritdoc />
    public bool IsEmptyName
    {
        get => _isEmptyName;
        set
        {
            if (_isEmptyName == value)
                return;

            _isEmptyName = value;
        }
    }

    /// <inheritdoc />
    public bool IsExistingName
    {
        get => _isExistingName;
        set
        {
            if (_isExistingName == value)
                return;

            _isExistingName = value;
        }
    }

    /// <summary>
    /// Implemented explicitly, so this property and CustomCloseButtonText can be reached only
    /// through an ICustomDialogViewModel reference.
    /// </summary>
    bool ICustomDialogViewModel.ShowCustomCloseButton
    {
        get => _showCustomCloseButton;
        set
        {
            if (_showCustomCloseButton == value)
                return;

            _showCustomCloseButton = value;
        }
    }

    string ICustomDialogViewModel.CustomCloseButtonText
    {
        get => _customCloseButtonText;
        set
        {
            if (string.Equals(_customCloseButtonText, value))
                return;

            _customCloseButtonText = value;
        }
    }

    /// <inheritdoc />
    public IDialogHost DialogHost
    {
        get => _dialogHost;
        set
        {
            if (Equals(_dialogHost, value))
                return;

            _dialogHost = value;
        }
    }
    /// <summary>
    ///     Подтверждает закрытие диалога.
    /// </summary>
    /// <param name="result">Результат закрытия диалога.</param>
    /// <returns>Признак возможности закрыть диалог.</returns>
    public bool OnClosing(DialogResult result)
    {
        if (result.IsNegative())
        {
            IsEmptyName = false;
            IsExistingName = false;
            return true;
        }

        // A null, empty or whitespace-only name counts as empty; for example, "   " gives true.
        IsEmptyName = string.IsNullOrEmpty(FileName) || string.IsNullOrWhiteSpace(FileName);
        // Uses an ordinal, case-insensitive match. For example, "Report" against an existing
        // "report" sets the flag, OnClosing returns false, and the dialog stays open.
        IsExistingName = ExistingFileNames.Contains(FileName, StringComparer.OrdinalIgnoreCase);

        return !IsEmptyName && !IsExistingName;
    }
}
