/*
 * Open-file settings; Filters is copied to the dialog's Filter.
 */
using JetBrains.Annotations;


namespace Utils.Wpf.Ui.Dialogs;

[UsedImplicitly]
public class OpenFileDialogSettings : FileDialogSettings
{
	[PublicAPI]
	public string Filters { get; set; } = string.Empty;
}
