/*
 * Result of the folder picker. When Canceled is true, DirectoryInfo is null and so is
 * DirectoryFullName.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;


namespace Utils.Wpf.Ui.Dialogs;

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
public class OpenDirectoryDialogResult
{
	public bool Canceled { get; }

	public string? DirectoryFullName => this.DirectoryInfo?.FullName;

	public DirectoryInfo? DirectoryInfo { get; }

	public OpenDirectoryDialogResult(bool canceled, DirectoryInfo? directoryInfo)
	{
		this.Canceled = canceled;
		this.DirectoryInfo = directoryInfo;
	}
}
