/*
 * Holds the checkbox and button captions for dialogs. Each caption starts from a localized
 * resource string and can be overridden.
 */
using Utils.Wpf.Ui.Dialogs.Resources;


namespace Utils.Wpf.Ui.Dialogs;

public class DialogSettings
{
	public DialogSettings()
	{
		CheckboxText = Strings.Dialog_Checkbox;
		OkButtonText = Strings.Dialog_Ok;
		CancelButtonText = Strings.Dialog_Cancel;
		YesButtonText = Strings.Dialog_Yes;
		NoButtonText = Strings.Dialog_No;
	}

	public string CheckboxText { get; set; }

	public string OkButtonText { get; set; }

	public string CancelButtonText { get; set; }

	public string YesButtonText { get; set; }

	public string NoButtonText { get; set; }
}
