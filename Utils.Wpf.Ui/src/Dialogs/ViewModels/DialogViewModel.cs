/*
 * View model for the info dialog: title and message plus captions.
 */
namespace Utils.Wpf.Ui.Dialogs.ViewModels;

internal class DialogViewModel : DialogViewModelBase
{
	public DialogViewModel(DialogSettings dialogSettings, string title, string message)
		: base(dialogSettings)
	{
		this.Title = title;
		this.Message = message;
	}

	public string Title { get; }

	public string Message { get; }
}
