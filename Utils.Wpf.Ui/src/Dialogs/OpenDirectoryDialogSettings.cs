/*
 * Folder picker settings; also controls the new-folder button.
 */
using JetBrains.Annotations;


namespace Utils.Wpf.Ui.Dialogs;

[UsedImplicitly]
public class OpenDirectoryDialogSettings : FileDialogSettings
{
	[PublicAPI]
	public bool CreateNewDirectoryEnabled { get; set; }
}
