using System.Windows.Controls;

namespace MideNia.Common.Scripts.Views;

/// <summary>
/// Asks for the name and unit of a custom value (GetCustomValueNameDialogViewModel).
/// </summary>
public partial class NewCustomValueDialog : UserControl
{
	public NewCustomValueDialog()
	{
		InitializeComponent();
	}
}
