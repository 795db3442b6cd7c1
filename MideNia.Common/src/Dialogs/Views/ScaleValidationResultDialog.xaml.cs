using System.Windows.Controls;

namespace MideNia.Common.Dialogs.Views;

/// <summary>
/// Shows the result of a scale validation (ScaleValidationResultDialogViewModel).
/// </summary>
public partial class ScaleValidationResultDialog : UserControl
{
	public ScaleValidationResultDialog()
	{
		InitializeComponent();
	}
}
