using System.Windows.Controls;

namespace MideNia.Common.FileInfos;

/// <summary>
/// Shows a file that failed to load (ErrorFileInfoDto).
/// </summary>
public partial class ErrorFileInfo : UserControl
{
	public ErrorFileInfo()
	{
		InitializeComponent();
	}
}
