using System.Windows.Controls;

namespace MideNia.Common.FileInfos;

/// <summary>
/// Shows a calibration file (CalibrationFileInfoDto).
/// </summary>
public partial class CalibrationFileInfo : UserControl
{
	public CalibrationFileInfo()
	{
		InitializeComponent();
	}
}
