using System.Windows.Controls;

namespace MideNia.Common.Camera.Views;

/// <summary>
/// Edits the mapped temperature range of the thermal cameras (ChangeThermalParametersViewModel).
/// </summary>
public partial class ChangeThermalParametersDialog : UserControl
{
	public ChangeThermalParametersDialog()
	{
		InitializeComponent();
	}
}
