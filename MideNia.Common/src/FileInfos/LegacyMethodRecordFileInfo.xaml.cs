using System.Windows.Controls;

namespace MideNia.Common.FileInfos;

/// <summary>
/// Shows a record of a legacy method (LegacyMethodRecordInfoDto).
/// </summary>
public partial class LegacyMethodRecordFileInfo : UserControl
{
	public LegacyMethodRecordFileInfo()
	{
		InitializeComponent();
	}
}
