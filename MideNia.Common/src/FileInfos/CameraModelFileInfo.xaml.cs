using System.Windows.Controls;

namespace MideNia.Common.FileInfos;

/// <summary>
/// Shows a camera model file (CameraModelFileInfoDto).
/// </summary>
public partial class CameraModelFileInfo : UserControl
{
	public CameraModelFileInfo()
	{
		InitializeComponent();
	}
}
