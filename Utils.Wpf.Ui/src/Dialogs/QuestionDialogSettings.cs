/*
 * Question dialog settings: tri-state Cancel button and checkbox confirmation.
 */
namespace Utils.Wpf.Ui.Dialogs;

public class QuestionDialogSettings : DialogSettings
{
	public bool ShowTriState { get; set; }

	public bool ShowCheckboxConfirmation { get; set; }
}
