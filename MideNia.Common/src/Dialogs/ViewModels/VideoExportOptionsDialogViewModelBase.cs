using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Privenex.WpfUtils;
using Prism.Commands;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs.ViewModels;

/// <summary>
///     View-модель базового диалога для настройки параметров экспорта видео.
/// </summary>
public abstract class VideoExportOptionsDialogViewModelBase: ICustomDialogViewModel, INotifyPropertyChanged
{
	/// <summary>
	///     Расширение AVI-файла.
	/// </summary>
	public const string AviFileExtension = "avi";

	private readonly IDialogService _dialogService;
	private string _exportFilePath;
	private string _selectedCodec;
	private bool _showCustomCloseButton;
	private string _customCloseButtonText;
	private IDialogHost _dialogHost;
	/// <summary>
	///     Создает новый экземпляр класса <see cref="VideoExportOptionsDialogViewModelBase" />.
	/// </summary>
	/// <param name="dialogService">Сервис работы с диалоговыми окнами.</param>
	protected VideoExportOptionsDialogViewModelBase(IDialogService dialogService)
	{
		_dialogService = dialogService;
		SelectExportFilePathCommand = new DelegateCommand(SelectExportFile);
	}

	/// <summary>
	///     Получает список доступных кодеков.
	/// </summary>
	public abstract IReadOnlyDictionary<string, string> AvailableCodecs { get; }

	/// <summary>
	/// A path with an extension is treated as a file and its folder is used; otherwise the value
	/// itself is taken as the folder. A null path stays null.
	/// </summary>
	private string InitialDirectory => Path.HasExtension(ExportFilePath) ? Path.GetDirectoryName(ExportFilePath) : ExportFilePath;

	/// <summary>
	///     Получает или задает путь к файлу для экспорта.
	/// </summary>
	public string ExportFilePath
	{
		get => _exportFilePath;
		set
		{
			if (string.Equals(_exportFilePath, value))
				return;

			_exportFilePath = value;
			// InitialDirectory is derived from this path, so its notification is raised before the
			// path's own.
			OnPropertyChanged(nameof(InitialDirectory));
			OnPropertyChanged(nameof(ExportFilePath));
		}
	}

	/// <summary>
	///     Получает команду выбора имени файла для экспорта.
	/// </summary>
	public ICommand SelectExportFilePathCommand { get; }

	/// <summary>
	///     Получает или задает выбранный кодек.
	/// </summary>
	public string SelectedCodec
	{
		get => _selectedCodec;
		set
		{
			if (string.Equals(_selectedCodec, value))
				return;

			_selectedCodec = value;
			OnPropertyChanged(nameof(SelectedCodec));
		}
	}

	/// <summary>
	///     Получает или задает видимость пользовательской кнопки закрытия.
	/// </summary>
	public bool ShowCustomCloseButton
	{
		get => _showCustomCloseButton;
		set
		{
			if (_showCustomCloseButton == value)
				return;

			_showCustomCloseButton = value;
			OnPropertyChanged(nameof(ShowCustomCloseButton));
		}
	}

	/// <summary>
	///     Получает или задает текст пользовательской кнопки закрытия.
	/// </summary>
	public string CustomCloseButtonText
	{
		get => _customCloseButtonText;
		set
		{
			if (string.Equals(_customCloseButtonText, value))
				return;

			_customCloseButtonText = value;
			OnPropertyChanged(nameof(CustomCloseButtonText));
		}
	}

	/// <summary>
	///     Получает или задает ссылку на хост диалога.
	/// </summary>
	public IDialogHost DialogHost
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
	///     Подтверждает закрытие диалога и проверяет корректность заполнения параметров.
	/// </summary>
	/// <param name="result">Результат закрытия диалога.</param>
	/// <returns>Признак возможности закрыть диалог.</returns>
	public virtual bool OnClosing(DialogResult result) =>
		result.IsNegative() || !string.IsNullOrEmpty(ExportFilePath) && Path.HasExtension(ExportFilePath);

	/// <summary>
	///     Открывает диалог выбора файла и сохраняет выбранное имя файла экспорта.
	/// </summary>
	private void SelectExportFile()
	{
		// Builds the "description|*.avi" pair the save dialog expects as a filter.
		var filter = $"{"AVI".ToUpper()}|*.{AviFileExtension}";
		var saveResult = _dialogService.SaveFile(InitialDirectory, null, AviFileExtension, filter);

		// A canceled or blank choice keeps the previous path instead of clearing it.
		if (saveResult.Canceled || string.IsNullOrWhiteSpace(saveResult.FileFullName))
			return;

		ExportFilePath = saveResult.FileFullName;
	}

	/// <inheritdoc />
	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	///     Уведомляет об изменении значения свойства.
	/// </summary>
	/// <param name="propertyName">Имя измененного свойства.</param>
	protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
	{
		var eventArgs = new PropertyChangedEventArgs(propertyName);
		// The handler is read once through ?. so a subscriber leaving between check and call
		// cannot cause a null call.
		PropertyChanged?.Invoke(this, eventArgs);
	}
}
