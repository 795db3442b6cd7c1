/*
 * Question dialog view model. The Cancel button appears only in tri-state mode. The confirmation
 * checkbox is shown when ShowCheckboxConfirmation is set.
 */
using System.Windows;


namespace Utils.Wpf.Ui.Dialogs.ViewModels;

internal class QuestionDialogViewModel : DialogViewModel
{
	private readonly QuestionDialogSettings _questionDialogSettings;

	public QuestionDialogViewModel(QuestionDialogSettings questionDialogSettings, string title, string message)
		: base(questionDialogSettings, title, message)
	{
		this._questionDialogSettings = questionDialogSettings;

		// Yes starts disabled when checkbox confirmation is required and enabled otherwise.
		this.IsYesEnabled = !questionDialogSettings.ShowCheckboxConfirmation;
	}

	public bool ShowTriState => this._questionDialogSettings.ShowTriState;

	public bool ShowCheckbox => this._questionDialogSettings.ShowCheckboxConfirmation;

	public bool IsYesEnabled { get; set; }

	public Visibility CancelButtonVisibility => this.ShowTriState ? Visibility.Visible : Visibility.Collapsed;

	public Visibility CheckboxVisibility => this.ShowCheckbox ? Visibility.Visible : Visibility.Collapsed;
}
