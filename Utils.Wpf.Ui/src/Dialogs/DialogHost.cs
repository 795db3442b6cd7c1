/*
 * A MaterialDesign DialogHost that also implements this library's IDialogHost.
 */
using System.Windows;


namespace Utils.Wpf.Ui.Dialogs;

using MD = MaterialDesignThemes.Wpf;

public class DialogHost : MD.DialogHost, IDialogHost
{
	public DialogHost()
	{
	}
}
