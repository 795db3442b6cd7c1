/*
 * Contract for view models given to ShowCustomDialog: close-button options, a host and a closing
 * hook.
 */
using Utils.Wpf.Ui.Dialogs;

namespace Utils.Wpf.Ui.Dialogs.ViewModels
{
	public interface ICustomDialogViewModel
	{
		bool ShowCustomCloseButton { get; set; }
		string CustomCloseButtonText { get; set; }
		IDialogHost? DialogHost { get; set; }

		bool OnClosing(DialogResult result);
	}
}
