using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs.ViewModels;

/// <summary>
///     Представляет модель представления для управления диалогом ввода текста.
/// </summary>
/// <remarks>
///     Данный класс предназначен для обработки ввода текста от пользователя через диалоговое окно, включая настройку заголовка,
///     подсказки и обработку закрытия окна. Наследуя интерфейс IDialogViewModel, класс реализует основные функции, такие как определение
///     возможности закрытия диалога и управление текстовыми данными, предоставляемыми интерфейсом ITextEditDialogViewModel.
/// </remarks>
public class TextEditDialogViewModel: ITextEditDialogViewModel, ICustomDialogViewModel
{
	/// <inheritdoc />
	public string Text { get; set; }

	/// <inheritdoc />
	bool ICustomDialogViewModel.ShowCustomCloseButton { get; set; }

	/// <inheritdoc />
	string ICustomDialogViewModel.CustomCloseButtonText { get; set; }

	/// <inheritdoc />
	public IDialogHost DialogHost { get; set; }

	/// <inheritdoc />
	public bool OnClosing(DialogResult result)
	{
		// Always allows closing; the text is neither validated nor rolled back on cancel.
		return true;
	}

	/// <inheritdoc />
	public string Title { get; set; } = "Edit Text";

	/// <inheritdoc />
	public string Hint { get; set; } = "Text to Edit";
}
