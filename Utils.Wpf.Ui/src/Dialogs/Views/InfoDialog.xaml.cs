/*
 * Info dialog view; InitializeComponent loads the XAML, then the view model is bound.
 */
using System.Windows.Controls;
using Utils.Wpf.Ui.Dialogs.ViewModels;


namespace Utils.Wpf.Ui.Dialogs.Views;

/// <summary>
/// Interaction logic for InfoDialog.xaml
/// </summary>
public partial class InfoDialog : UserControl
{
	internal InfoDialog(DialogViewModel viewModel)
	{
		this.InitializeComponent();
		this.DataContext = viewModel;
	}
}
