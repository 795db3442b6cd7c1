/*
 * Custom dialog view. It binds the view model and then hands the view's inner MyDialogHost to the
 * custom content.
 */
using System.Windows.Controls;
using Utils.Wpf.Ui.Dialogs.ViewModels;


namespace Utils.Wpf.Ui.Dialogs.Views;

/// <summary>
/// Interaction logic for CustomDialog.xaml
/// </summary>
public partial class CustomDialog : UserControl
{
	internal CustomDialog(CustomDialogViewModel viewModel)
	{
		this.InitializeComponent();

		this.DataContext = viewModel;
		// Runs after InitializeComponent, which creates MyDialogHost from the XAML.
		viewModel.RegisterDialogHost(this.MyDialogHost);
	}
}
