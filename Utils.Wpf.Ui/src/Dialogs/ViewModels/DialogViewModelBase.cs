/*
 * Exposes DialogSettings captions read-only to dialog views. Each property reads the settings
 * object on every access, so it is not a copy taken at construction.
 */
namespace Utils.Wpf.Ui.Dialogs.ViewModels;

internal abstract class DialogViewModelBase
{
	private readonly DialogSettings _dialogSettings;

	internal DialogViewModelBase(DialogSettings dialogSettings)
	{
		this._dialogSettings = dialogSettings;
	}

	public string CheckboxText => this._dialogSettings.CheckboxText;

	public string OkButtonText => this._dialogSettings.OkButtonText;

	public string CancelButtonText => this._dialogSettings.CancelButtonText;

	public string YesButtonText => this._dialogSettings.YesButtonText;

	public string NoButtonText => this._dialogSettings.NoButtonText;
}
