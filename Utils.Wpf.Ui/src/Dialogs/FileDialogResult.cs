/*
 * Result of the open and save file dialogs. When Canceled is true, FileInfo is null and so is
 * FileFullName.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using JetBrains.Annotations;


namespace Utils.Wpf.Ui.Dialogs;

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
public class FileDialogResult
{
	[PublicAPI]
	public bool Canceled { get; }

	/// <summary>
	/// Derived from FileInfo, so it is null whenever FileInfo is null.
	/// </summary>
	[PublicAPI]
	public string? FileFullName => this.FileInfo?.FullName;

	[PublicAPI]
	public FileInfo? FileInfo { get; }

	public FileDialogResult(bool canceled, FileInfo? fileInfo)
	{
		this.Canceled = canceled;
		this.FileInfo = fileInfo;
	}
}
