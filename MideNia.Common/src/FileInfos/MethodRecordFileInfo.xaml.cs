/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML-defined
 * content.
 */
using System.Windows.Controls;

namespace MideNia.Common.FileInfos;

public partial class MethodRecordFileInfo : UserControl
{
	public MethodRecordFileInfo()
	{
		InitializeComponent();
	}
}
