using System.Windows.Controls;

namespace MideNia.Common.Scripts.Views;

/// <summary>
/// Edits a custom value script (CustomValueScriptDocumentViewModel) in the script editor.
/// </summary>
public partial class CustomValueScriptDocumentEditor : UserControl
{
	public CustomValueScriptDocumentEditor()
	{
		InitializeComponent();
	}
}
