using System;
using System.Collections.Generic;
using System.Linq;
using MideNia.Common.Resources;
using PropertyChanged;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs.ViewModels;

/// <summary>
///     View-модель диалога переименования записи.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class RenameRecordDialogVm: ICustomDialogViewModel
{
	private readonly IReadOnlyList<string> _availableRecordNames;
	private readonly string _originalName;
	private string _recordName;
	private string _validationErrors;
	private bool _showCustomCloseButton;
	private string _customCloseButtonText;
	private IDialogHost _dialogHost;

	/// <summary>
	///     Создает новый экземпляр класса <see cref="RenameRecordDialogVm" />.
	/// </summary>
	/// <param name="recordName">Исходное имя записи.</param>
	/// <param name="availableRecordNames">Имена записей, которые должны быть проверены на конфликт при переименовании.</param>
	public RenameRecordDialogVm(string recordName, IReadOnlyList<string> availableRecordNames)
	{
		// The list is kept by reference, so later changes to it by the caller are seen at
		// validation time.
		_availableRecordNames = availableRecordNames;
		_originalName = recordName;

		// Starts equal to the original name, so closing without an edit needs no validation.
		RecordName = recordName;
	}

	/// <summary>
	///     Получает или задает имя записи.
	/// </summary>
	public string RecordName
	{
		get => _recordName;
		set
		{
			if (string.Equals(_recordName, value, StringComparison.Ordinal))
				return;

			_recordName = value;
		}
	}

	/// <summary>
	///     Получает признак наличия ошибок в форме.
	/// </summary>
	public bool HasErrors => !string.IsNullOrEmpty(ValidationErrors);

	/// <summary>
	///     Получает текст ошибок валидации формы.
	/// </summary>
	public string ValidationErrors
	{
		get => _validationErrors;
		private set
		{
			if (string.Equals(_validationErrors, value, StringComparison.Ordinal))
				return;

			_validationErrors = value;
		}
	}

	/// <inheritdoc />
	public bool ShowCustomCloseButton
	{
		get => _showCustomCloseButton;
		set
		{
			if (_showCustomCloseButton == value)
				return;

			_showCustomCloseButton = value;
		}
	}

	/// <inheritdoc />
	public string CustomCloseButtonText
	{
		get => _customCloseButtonText;
		set
		{
			if (string.Equals(_customCloseButtonText, value, StringComparison.Ordinal))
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
    ///     Обрабатывает закрытие диалога переименования и проверяет корректность нового имени записи.
    /// </summary>
	public bool OnClosing(DialogResult result)
	{
		// None, cancel-type results and an unchanged name (ordinal, case-sensitive) close without
		// validation. So a list that holds the original name itself does not block keeping it.
		if (result == DialogResult.None || result.IsNegative() || _originalName == RecordName)
			return true;

		var errors = new List<string>();

		// Both checks run, so several messages can be reported at once.
		if (string.IsNullOrWhiteSpace(RecordName))
			errors.Add(Strings.RenameRecordEmpty);

		// The clash check ignores case: with "Run1" listed, "run1" is rejected, but a case-only
		// change of the original name also lands here if the list holds it.
		if (_availableRecordNames.Contains(RecordName, StringComparer.OrdinalIgnoreCase))
			errors.Add(Strings.RenameRecordExists);

		// Errors are joined one per line; an empty list gives an empty string, which makes
		// HasErrors false.
		ValidationErrors = string.Join(Environment.NewLine, errors);
		return !HasErrors;
	}
}
