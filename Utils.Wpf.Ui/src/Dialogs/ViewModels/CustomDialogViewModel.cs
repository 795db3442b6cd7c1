/*
 * View model for a caller-supplied custom dialog. It wraps the caller's ICustomDialogViewModel and
 * passes the close request on to it. It also gives that content the nested host found in
 * CustomDialog.
 */
using System.Windows;
using MaterialDesignThemes.Wpf;
using Utils.Wpf.Ui.Dialogs.Resources;


namespace Utils.Wpf.Ui.Dialogs.ViewModels;

internal class CustomDialogViewModel : DialogViewModelBase
{
	public CustomDialogViewModel(ICustomDialogViewModel customViewModel, DialogSettings settings)
		: base(settings)
	{
		this.CustomContent = customViewModel;

		// Falls back to the localized Cancel caption when the content supplies none.
		this.CustomCloseButtonText = this.CustomContent.CustomCloseButtonText ?? Strings.Dialog_Cancel;

		this.ShowCustomCloseButton = this.CustomContent.ShowCustomCloseButton;
	}

	public bool ShowCustomCloseButton { get; }

	public string CustomCloseButtonText { get; }

	public ICustomDialogViewModel CustomContent { get; }

	/// <summary>
	/// A null parameter counts as None. If the content's OnClosing returns false, the close is
	/// canceled and the dialog stays open.
	/// </summary>
	public void OnDialogClosing(object sender, DialogClosingEventArgs eventArgs)
	{
		var dialogResult = (DialogResult?) eventArgs.Parameter ?? DialogResult.None;

		if (!this.CustomContent.OnClosing(dialogResult))
			eventArgs.Cancel();
	}

	public void RegisterDialogHost(IDialogHost dialogHost)
	{
		this.CustomContent.DialogHost = dialogHost;
	}
}
