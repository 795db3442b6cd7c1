/*
 * Save-file settings: initial file name, default extension and filter string.
 */
using JetBrains.Annotations;


namespace Utils.Wpf.Ui.Dialogs;

[UsedImplicitly]
public class SaveFileDialogSettings : FileDialogSettings
{
	[PublicAPI]
	public string? InitialFile { get; set; }

	[PublicAPI]
	public string? DefaultExtension { get; set; }

	[PublicAPI]
	public string Filters { get; set; } = string.Empty;
}
