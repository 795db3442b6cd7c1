/*
 * Base settings for the file and folder dialogs, giving each one an initial directory normalized
 * for the Vista dialogs.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using JetBrains.Annotations;


namespace Utils.Wpf.Ui.Dialogs;

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
public abstract class FileDialogSettings
{
	[PublicAPI]
	public string InitialDirectory { get; set; } = default!;

	/// <summary>
	/// Returns an empty string for null or empty input. Otherwise it adds a trailing separator, so
	/// "C:\Data" becomes "C:\Data\" and "C:\Data\" is unchanged.
	/// </summary>
	internal string GetVistaFileDialogInitialDirectory()
	{
		var dir = this.InitialDirectory;
		if (string.IsNullOrEmpty(dir))
			return string.Empty;

		if (dir[dir.Length - 1] != Path.DirectorySeparatorChar)
		{
			dir += Path.DirectorySeparatorChar;
		}

		return dir;
	}
}
