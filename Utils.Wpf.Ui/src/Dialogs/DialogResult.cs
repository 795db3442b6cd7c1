/*
 * Dialog outcomes; None is listed first, so it is the enum's default value.
 */
namespace Utils.Wpf.Ui.Dialogs
{
	public enum DialogResult
	{
		None,
		Ok,
		Cancel,
		Yes,
		No,
		CustomAction,
	}
}
