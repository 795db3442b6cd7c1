using System.Windows.Controls;

namespace MideNia.Common.FileInfos;

/// <summary>
/// Shows an offline method file (OfflineMethodFileInfoDto).
/// </summary>
public partial class OfflineMethodFileInfo : UserControl
{
	public OfflineMethodFileInfo()
	{
		InitializeComponent();
	}
}
